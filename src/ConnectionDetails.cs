/*
 * Holds one player's match state: identity, readiness, team, score counters, and the materials and
 * tints for that player's colour. The constructor sets defaults and reads _NetworkManager.inst and
 * GameManager.settings, so both must exist first. SetMaterials should run once pColorIndex holds
 * the chosen colour, because it uses that index into the manager's colour name and swatch arrays.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Net.Sockets;

/// <summary>
/// Serializable lets Unity serialize these public fields, for example to show them in the
/// Inspector.
/// </summary>
[ System.Serializable ]
public class ConnectionDetails
{
    public string pName;
    public string pDeviceID;

    public bool pReady;
    public bool pServer;

    public int pPlayerID;
    public int pIndex;
    public int pColorIndex;
    public PhotonPlayer pNetworkPlayerID;
    public string pCountry;
	
	public Texture2D pFlag;
    public UnitColors pColor;
	
    public Color pPlayerColour;
    public Color pUIColour;

    public Color pMenUIColour;

    public int pStyle;
    public int pTeam;
    public int pCurrentTarget;

    public int pScore;
    public int pLives;
    public int pBonus;
    public int pResources;

    public int pPlayersBought;
    public int pEnemiesKilled;
    public int pAgentsKilled;

    public int pPlayersLost;
    public int pPlayersSold;

    public int pCubesEarned;

    public WinState pWinState;
    public List<int> pAgentsKilledScore;

    public Material pPlayerProjectiles;
    public Material pPlayerMaterial;
    public Material pPlayerWeapon;
    public Material pIconMaterial;
    public Material pPlacementMaterial;

    public Transform pPlayerBlood;

    public Material pPlayerRadius;

    public Texture2D pPlatform;

    public int pDisconnectionsSkirmish;
    public int pDisconnectionsMayhem;

    public int pRankSkirmish;
    public int pRankMayhem;

    public GameObject pConnector;

    public Transform pBaseTransform;
    public int pBaseID;
    public bool pAI;

    public int pPlayersSpawned;

    public ConnectionDetails()
	{
        pReady = false;
        pServer = false;
        pAI = false;

        pDeviceID = GameManager.personalIdentifier;
        // Throws if GameManager.settings is null; the value read here is replaced by string.Empty
        // two lines below.
        pCountry =  GameManager.settings.playerCountryCode;
        pName = string.Empty;
        pCountry = string.Empty;
		
        pIndex = 0;
        pColorIndex = 0;
        // pBaseID starts at 99 rather than 0, unlike the other numeric fields.
        pBaseID = 99;

        // Also needs _NetworkManager.inst; both textures start as the same emptyFlag.
        pPlatform = _NetworkManager.inst.emptyFlag;
        pFlag = _NetworkManager.inst.emptyFlag;

        pDisconnectionsSkirmish = 0;
        pDisconnectionsMayhem = 0;
        
        pRankSkirmish = 0;
        pRankMayhem = 0;

        pBaseTransform = null;
        pConnector = null;

        pScore = 0;
        pBonus = 0;
        pLives = 0;
        pResources = 0;

        pPlayersBought = 0;
        pPlayersLost = 0;
        pPlayersSold = 0;

        pEnemiesKilled = 0;
        pAgentsKilled = 0;
        
        pCubesEarned = 0;

        pWinState = WinState.None;
        pPlayersSpawned = 0;

        // Created empty so callers can add scores without a null check.
        pAgentsKilledScore = new List<int>();
    }

    /// <summary>
    /// Builds each resource path by appending the colour name at pColorIndex to a fixed prefix, so
    /// a name of Blue gives Materials/ManBlue. An out-of-range index throws. A missing asset, or
    /// one of another type, leaves the field null.
    /// </summary>
    public void SetMaterials()
    {
        pPlayerProjectiles = Resources.Load("Materials/Bullet" + _NetworkManager.inst.unitColorNames[pColorIndex], typeof(Material)) as Material;
        pPlayerMaterial = Resources.Load("Materials/Man" + _NetworkManager.inst.unitColorNames[pColorIndex], typeof(Material)) as Material;
        pPlayerWeapon = Resources.Load("Materials/Prop" + _NetworkManager.inst.unitColorNames[pColorIndex], typeof(Material)) as Material;
        pPlayerBlood = Resources.Load("Blood/BloodCubes" + _NetworkManager.inst.unitColorNames[pColorIndex], typeof(Transform)) as Transform;
        pPlayerRadius = Resources.Load("Materials/Radius" + _NetworkManager.inst.unitColorNames[pColorIndex], typeof(Material)) as Material;
        pIconMaterial = Resources.Load("Materials/Icon" + _NetworkManager.inst.unitColorNames[pColorIndex], typeof(Material)) as Material;
        pPlacementMaterial = Resources.Load("Materials/Placement" + _NetworkManager.inst.unitColorNames[pColorIndex], typeof(Material)) as Material;

        // Color is a struct, so setting alpha changes only this copy and not the shared swatch.
        pUIColour = _NetworkManager.inst.unitColorSwatches[pColorIndex];
        pUIColour.a = 0.9f;
        
        pMenUIColour = _NetworkManager.inst.unitColorSwatches[pColorIndex];
        pMenUIColour.a = 0.8f;
    }
}
