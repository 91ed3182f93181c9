// Stand-in for the game ROUNDS, the host that TabStyle is a mod for; not rebuilt here. Plain: the
// match's players, their cards and numbers are held in fields. AddPlayer, RemovePlayer and
// CardInfo.Create are the stand-in's own: the host sets up a match with them.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Photon.Pun;
using UnityEngine;

public class PlayerManager : MonoBehaviour
{
    public static PlayerManager instance;
    public List<Player> players = new List<Player>();

    private void Awake() { instance = this; }

    public Player AddPlayer(string nickName, int teamID, bool local)
    {
        var go = new GameObject(nickName);
        Player p = go.AddComponent<Player>();
        p.playerID = players.Count;
        p.teamID = teamID;
        p.data = go.AddComponent<CharacterData>();
        p.data.view = go.AddComponent<PhotonView>();
        p.data.view.IsMine = local;
        p.data.view.Owner = new Photon.Realtime.Player { NickName = nickName };
        if (local) p.data.playerActions = new PlayerActions();
        players.Add(p);
        return p;
    }

    public void RemovePlayer(Player p)
    {
        players.Remove(p);
        Destroy(p.gameObject);
    }
}

public class Player : MonoBehaviour
{
    public int playerID;
    public int teamID;
    public CharacterData data;
}

public class PlayerActions { }

public class CharacterData : MonoBehaviour
{
    public float health = 100f;
    public float maxHealth = 100f;
    public List<CardInfo> currentCards = new List<CardInfo>();
    public PlayerActions playerActions;
    public PhotonView view;
    // The player's numbers by TabInfo's stat name; the game keeps them on its gun, block and movement.
    public readonly Dictionary<string, string> numbers = new Dictionary<string, string>();
}

public class CardInfo : MonoBehaviour
{
    public enum Rarity { Common, Uncommon, Rare }

    public string cardName;
    public Rarity rarity;

    // A card as the game makes one: the card with its visuals under it.
    public static CardInfo Create(string cardName, Rarity rarity)
    {
        var go = new GameObject(cardName, typeof(RectTransform));
        CardInfo card = go.AddComponent<CardInfo>();
        card.cardName = cardName;
        card.rarity = rarity;
        var visuals = new GameObject("Card Base", typeof(RectTransform));
        visuals.transform.SetParent(go.transform, false);
        visuals.AddComponent<CardVisuals>();
        visuals.AddComponent<SetScaleToZero>();
        return card;
    }
}

public class CardVisuals : MonoBehaviour
{
    public bool firstValueToSet;
}

public class SetScaleToZero : MonoBehaviour { }

public class PlayerSkin
{
    public Color winText;
}

public class EscapeMenuHandler : MonoBehaviour
{
    public bool isOpen;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ToggleEsc() { isOpen = !isOpen; }
}
