/*
 * Keeps one persistent MonoBehaviour in charge of the Photon multiplayer flow, from the splash
 * screen through the lobby to loading a level. Awake sets shared settings and fades the splash
 * before the menu loads. CreateNewGameGo connects, authenticates and creates a room; the room name
 * and custom properties it writes are what ProcessRoomsList and OnJoinedRoom read back. Each
 * joiner announces itself with a buffered AddPlayer RPC, which turns the pipe-separated name from
 * SetPlayerName into a GameManager.preConnectionList entry. LoadLevelAll pauses messaging, moves
 * those entries into GameManager.connectionList, fills AI slots, assigns teams and colours, loads
 * the level and resumes messaging.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Security;
using System.Security.Cryptography;

public class _NetworkManager:Photon.MonoBehaviour {

	public GUITexture 	splash;
	/// <summary>
	/// Set in Awake; CreateNewGameGo reads numWavesNum through this static rather than through
	/// this.
	/// </summary>
	public static _NetworkManager inst;
	
	public string[] visualStyles = {"NONE", "EYEPATCH", "NINJA", "PC", "MAC", "SMILEY", "ALIEN", "SKELETON"};
	public GameObject gameLevel;

	public Color[] teamBlueColors;
	public Color[] teamRedColors;

	public Color[] unitColorSwatches;
	public string[] unitColorNames;

	public Texture2D[] unitColorTextures;
	
	public Texture2D[] unitSkins;
	
	public Texture2D[] levelTextures;
	public Texture2D checkBoxOn;
	public Texture2D checkBoxOff;

	public Texture2D whiteSwatch;
	
	public Material materialLevelMobile;
	
	public LayerMask cullinkMaskMobile;
	
	/// <summary>
	/// One flag per colour index, true once a unit uses that colour; LoadLevelAll clears and
	/// refills it, and AddNetworkPlayer bounds incoming colour indices by its length.
	/// </summary>
	public bool[] colsTaken = new bool[10];
	
	private bool isReady;
	
	public string[] aiNames = {"ATRAX", "LINUS", "PILAT", "NUMBO", "ALTAR", "HEXOG"};

	public Texture2D emptyFlag;
	public Texture2D[] platforms;
	public Texture2D[] platformsSmall;
	public LayerMask[] enemyMasks;
	
	/// <summary>
	/// Display labels that pair by position with numWavesNum; the wave settings store the position,
	/// so "*" maps to 10000 waves.
	/// </summary>
	public string[] numWaves = {"20", "30", "40", "50", "*"};
	public int[] numWavesNum = {20, 30, 40, 50, 10000};
	public string[] diffs = {"EASY", "MEDIUM", "OMG"};
	
	void Awake () {

		// Keeps this object, and the inst singleton, alive across every Application.LoadLevel call
		// to the menu and to levels.
		DontDestroyOnLoad(this);

		// Transparent until FadeSplash makes it opaque, so nothing shows before the coroutine
		// starts.
		splash.color = new Color(.5f,.5f,.5f,0);

		inst 			= this;

		Go.duplicatePropertyRule 	= DuplicatePropertyRuleType.RemoveRunningProperty;
		
		HintManager.Load();

		GameManager.LoadSettings();

		Application.targetFrameRate = 60;
		GameManager.GameState = State.Menu;
		PhotonNetwork.sendRateOnSerialize 		= 3;
		
		StartCoroutine( FadeSplash() );
		
	}
	
	/// <summary>
	/// Shows the splash fully opaque for two seconds, then lowers alpha by the frame time each
	/// frame, so the fade lasts about one second, then loads the menu scene.
	/// </summary>
	private IEnumerator FadeSplash() {
		
		Color col = new Color(.5f,.5f,.5f,1);
		
		splash.color = col;
		
		yield return new WaitForSeconds(2);
		
		while (col.a > 0) {
			
			col.a -= Time.deltaTime;
			
			splash.color = col;
		
			yield return null;
			
		}
		
		// The last subtraction can leave alpha slightly below zero, so it is pinned to exactly
		// zero.
		col.a = 0;
		splash.color = col;
		
		Application.LoadLevel("__Menu");
		
	}
	
	/// <summary>
	/// ANDs pReady over every connection; with an empty connectionList the result stays true.
	/// </summary>
	private void checkReady() {
		
		isReady = true;
		
		foreach (KeyValuePair<int, ConnectionDetails> item in GameManager.connectionList) {
			
			isReady = isReady && item.Value.pReady;
			
		}
		
	}
	
	/// <summary>
	/// Stores the host name first, then joins only if the room is in the cached room list;
	/// otherwise it runs the join-failure handler directly, so the private-room failure flags get
	/// set in both cases.
	/// </summary>
	public void JoinGame(string room, string host) {

		nameOfHost = host;
		
		if (CheckRoomExists(room)) {
		
			D.Log("*** Joining "+room+" from host "+host);
			PhotonNetwork.JoinRoom(room);
			
		} else {
			
			D.Log("*** Room: "+room+" does not exist!");
			OnPhotonJoinRoomFailed();
			
		}
		
	}

	/// <summary>
	/// Exact-name linear search over the room list most recently received from Photon.
	/// </summary>
	public bool CheckRoomExists(string room) {
		
		foreach (RoomInfo game in PhotonNetwork.GetRoomList()) {
			
			if (game.name == room) {
				
				return true;
				
			}
			
		}
		
		return false;
		
	}
	
	/// <summary>
	/// Packs six fields into the Photon player name, joined by '|'; AddNetworkPlayer splits on '|'
	/// and accepts only exactly six parts, so a player name that contains '|' yields extra parts
	/// and the Anonymous defaults.
	/// </summary>
	public void SetPlayerName() {
		
		PhotonNetwork.playerName = string.Format("{0}|{1}|{2}|{3}|{4}|{5}", GameManager.settings.opt_playername, GameManager.personalIdentifier, GameManager.settings.playerCountryCode, GameManager.platformID, GameManager.settings.opt_colorMan1, GameManager.settings.opt_textureMan1);
		
	}
	
	public void CreateNewGame() {
		
		StartCoroutine(CreateNewGameGo());
		
	}
	
	/// <summary>
	/// Resets any old connection, connects, waits up to ten seconds for authentication, then builds
	/// room properties and a name from the current play mode and creates the room unless that name
	/// is already listed.
	/// </summary>
	private IEnumerator CreateNewGameGo() {
		
		SetPlayerName();

		GameManager.GameState 	= State.PreLobby;
		networkMessage 	= "CONNECTING TO MULTI-PLAYER SERVER";
		
		yield return new WaitForSeconds(1);
		
		PhotonNetwork.offlineMode 	= false;
		float connectTimer 			= 10;
		
		// Waits frame by frame until the old connection is fully down before ConnectUsingSettings
		// starts a new one.
		if (PhotonNetwork.connectionState != ConnectionState.Disconnected ) {
			PhotonNetwork.Disconnect();
			while (PhotonNetwork.connectionState != ConnectionState.Disconnected ) {
				networkMessage = "RESETTING NETWORK HOST CONNECTION";
				yield return null;
			}
		}
		
		PhotonNetwork.ConnectUsingSettings( GameManager.networkVersion.ToString() );
		
		networkMessage 	= "AUTHENTICATING";
		
		while (connectTimer > 0 && PhotonNetwork.connectionStateDetailed != PeerState.Authenticated) {
			
			connectTimer -= Time.deltaTime;
			yield return null;
			
		}
		
		// After the timeout, the code disconnects and returns to the menu without creating a room.
		if (PhotonNetwork.connectionStateDetailed != PeerState.Authenticated) {
			
			PhotonNetwork.Disconnect();
			GameManager.GameState = State.Menu;
			yield break;
			
		}
		
		Hashtable roomData= new Hashtable();
		
		// Keeps a leaving player's networked objects in the room instead of having Photon remove
		// them.
		PhotonNetwork.autoCleanUpPlayerObjects = false;
		
		networkMessage 	= "CREATING GAME SESSION";
		
		// Maximum player count passed to CreateRoom; skirmish is always two.
		int maxRoomNumber = 2;
		string roomName = string.Empty;
		
		switch (GameManager.settings.opt_playMode) {
			
		case PlayModes.Skirmish:
			
			maxRoomNumber 	= 2;

			roomData.Add("type", 		"skirmish");
			roomData.Add("numPlayers", 	"2");
			roomData.Add("fillAI", 		"0");
			roomData.Add("teams", 		"0");
			
			// Stores the wave count itself, e.g. setting 2 gives "40", while the room name below
			// stores the setting index 2.
			roomData.Add("waves", _NetworkManager.inst.numWavesNum[ GameManager.settings.opt_numSkirmishWaves ].ToString() );
			
			// Comma-separated fields ending in the "@@S" marker that ProcessRoomsList uses to sort
			// rooms; the network password is part of the name, so the same settings with a
			// different password give a different room.
			roomName 		= string.Format("{0},{1},{2},{3},{4},{5},{6},@@S", GameManager.settings.opt_levelnameMP, GameManager.settings.opt_playername, GameManager.settings.playerCountryCode, GameManager.platformID, GameManager.settings.opt_numSkirmishWaves, GameManager.personalIdentifier, GameManager.networkPassword);

			roomName	+= ",@S";

			break;
			
		case PlayModes.Mayhem:
			
			maxRoomNumber 	= GameManager.settings.opt_numNetworkPlayers;

			roomData.Add("type", 		"mayhem");
			// Stored as an int here but as the string "2" for skirmish; OnJoinedRoom calls
			// ToString before Convert.ToInt32, so both forms parse.
			roomData.Add("numPlayers", 	maxRoomNumber);
			roomData.Add("fillAI", 		GameManager.settings.opt_networkFillAI ? "1" : "0");
			roomData.Add("teams", 		GameManager.settings.opt_teams ? "1" : "0");
			
			roomData.Add("waves", _NetworkManager.inst.numWavesNum[ GameManager.settings.opt_numMayhemWaves ].ToString() );
			
			// Teams appear in the name as "YES" or "-", and the "@@M" marker places the room in
			// roomListMayhem.
			roomName		= string.Format("{0},{1},{2},{3},{4},{5},{6},{7},@@M", GameManager.settings.opt_levelnameMH, GameManager.settings.opt_playername, GameManager.settings.playerCountryCode, GameManager.platformID, GameManager.settings.opt_numMayhemWaves, (GameManager.settings.opt_teams) ? "YES" : "-", GameManager.personalIdentifier, GameManager.networkPassword);
			
			break;
			
		}

		// A matching name in the cached list ends the attempt: disconnect and return to the menu.
		if (!CheckRoomExists(roomName)) {
		
			PhotonNetwork.CreateRoom(roomName, true, true, maxRoomNumber, roomData, new string[0]);
			
		} else {
		
			D.Log("Room exists, sorry!");
			
			PhotonNetwork.Disconnect();
			GameManager.GameState = State.Menu;
			
		}	
		
	}
	
	/// <summary>
	/// Only the master client clears the status message and the internet-issues flag.
	/// </summary>
	void OnCreatedRoom() {
		
		if (!PhotonNetwork.isMasterClient) {
			return;
		}
		
		networkMessage = string.Empty;
		
		GameManager.internetIssues = false;

	}

	/// <summary>
	/// Copies element by element, so a shorter array leaves the later slots unchanged.
	/// </summary>
	[RPC]
	private void SetPositions(int[] pos) {
		for (int a=0;a<pos.Length; a++) {
			positionAllocations[a] = pos[a];
		}
	}
	
	/// <summary>
	/// Six start slots; 99 marks a slot with no player number yet.
	/// </summary>
	public int[] positionAllocations = new int[]{99,99,99,99,99,99};
	
	/// <summary>
	/// Builds a random permutation of 0..5 by rejection: reset every slot to 99, then for each
	/// player number retry random slots until a free one turns up, yielding a frame per retry.
	/// After five placements only one slot is free, so each try hits it with chance 1/6.
	/// </summary>
	private IEnumerator RandomisePositions() {
		
		int p = 0;
		while (p < positionAllocations.Length) {
			positionAllocations[p] = 99;
			p++;
		}
		
		p = 0;
		
		while (p < positionAllocations.Length) {
			
			int r = Random.Range(0, positionAllocations.Length);
			while (positionAllocations[r] != 99) {
				r = Random.Range(0, positionAllocations.Length);
				yield return null;
			}
			
			positionAllocations[r] = p;
			
			p++;
			
		}
		
		yield return null;
		
		// Buffered for all, so clients who join later still receive the same layout when they
		// enter.
		photonView.RPC("SetPositions", PhotonTargets.AllBuffered, positionAllocations);
		
		D.Log("Sending positions");

	}
	
	[RPC]
	public void ChangeAI(bool ai) {
		GameManager.settings.opt_networkFillAI = ai;
	}
	
	/// <summary>
	/// Keys are Photon player ID minus one, the same keys AddNetworkPlayer uses; unknown keys are
	/// only logged.
	/// </summary>
	[RPC]
	public void ChangeTeam(int index, int team) {
		
		if ( GameManager.preConnectionList.ContainsKey( index ) ) {
			
			GameManager.preConnectionList[index].pTeam = team;
			
		} else {
			
			D.Log("Cant change teams for index: "+index);
			
		}
		
	}
	
	[RPC]
	private void AddPlayer(PhotonPlayer player) {
		StartCoroutine(AddNetworkPlayer(player));
	}
	
	/// <summary>
	/// Builds a ConnectionDetails from the packed player name and stores it under the player's key,
	/// replacing any earlier entry for that key.
	/// </summary>
	private IEnumerator AddNetworkPlayer(PhotonPlayer player) {

		// Only for a non-master client handling its own first entry, while the lobby list is still
		// empty.
		if ( (GameManager.preConnectionList.Count == 0) && (player == PhotonNetwork.player) && (!PhotonNetwork.isMasterClient) ) {
			yield return new WaitForSeconds(1); // WAIT FOR MATERIAL LAYOUT TO ARRIVE
		}

		string[] playerDetails 	= player.name.Split("|"[0]);
		// Photon IDs start at 1, so ID 1 maps to key 0; the clamp sends every ID above 11 to key
		// 10, where entries replace each other.
		int pid = Mathf.Clamp(player.ID - 1, 0, 10);
		
		ConnectionDetails c = new ConnectionDetails();
		
		if (playerDetails.Length == 6) {

			c.pName 		= playerDetails[0];
			c.pDeviceID 	= playerDetails[1];
			c.pCountry 		= playerDetails[2];

			// A bad or out-of-range platform index gives -1 and the empty flag texture.
			int platformIndex = ParseIndex(playerDetails[3], inst.platforms.Length, -1);
			c.pPlatform		= (platformIndex >= 0) ? inst.platforms[platformIndex] : emptyFlag;
			// Country code selects a texture under Resources/Flags; an unknown code loads null and
			// falls back below.
			c.pFlag 		= (Texture2D) Resources.Load("Flags/"+c.pCountry, typeof(Texture2D));
			
			if (c.pFlag == null) {
				c.pFlag 		= emptyFlag;
			}
			
			// Limited by the shorter of colsTaken and the swatches; an invalid value falls back to
			// the local player's own colour setting.
			c.pColorIndex 	= ParseIndex(playerDetails[4], Mathf.Min(colsTaken.Length, unitColorSwatches.Length), GameManager.settings.opt_colorMan1);
			c.pStyle 		= System.Convert.ToInt32(playerDetails[5]);

		} else {
			
			c.pName 		= "Anonymous";
			c.pDeviceID 	= "N/A";

			c.pCountry 		= "*";
			
			c.pPlatform		= emptyFlag;
			c.pFlag 		= emptyFlag;
			
			c.pColorIndex 	= GameManager.settings.opt_colorMan1;
			c.pStyle 		= GameManager.settings.opt_textureMan1;
			
		}
		
		c.pPlayerID 		= pid;
		c.pNetworkPlayerID 	= player;
		
		if ( (GameManager.settings.opt_playMode == PlayModes.Mayhem) && GameManager.settings.opt_teams ) {
			
			// Alternates by arrival: with 0 entries team 0, with 1 entry team 1, with 2 entries
			// team 0.
			c.pTeam 		= ( GameManager.preConnectionList.Count%2 == 0 || GameManager.preConnectionList.Count == 0) ? 0 : 1;
			
		} else {
			
			c.pTeam 		= c.pIndex;
			
		}

		if (!GameManager.preConnectionList.ContainsKey( pid )) {
			
			GameManager.preConnectionList.Add(pid, c);
			
		} else {
			
			GameManager.preConnectionList[pid] = c;
			
		}
		
		c.SetMaterials();

		yield return null;

	}
	
	/// <summary>
	/// Online, the RPC reaches every client including this one; offline, the same coroutine runs
	/// only here.
	/// </summary>
	public void LoadNetworkLevel(string level, bool reMatch) {

		if (!PhotonNetwork.offlineMode) {
			
			photonView.RPC("LoadLevelAll", PhotonTargets.All, level, reMatch);
			
		} else {
			
			StartCoroutine( LoadLevelAll(level, reMatch) );
			
		}

	}
	
	/// <summary>
	/// Runs on every client: pauses Photon traffic, rebuilds connectionList unless this is a
	/// rematch, resets per-round stats, assigns teams and colours, loads the level, then resumes
	/// traffic. A master alone in the room drops to offline mode first.
	/// </summary>
	[RPC]
	public IEnumerator LoadLevelAll(string level, bool reMatch) {
		
		if (!PhotonNetwork.offlineMode) {
			
			// With no other human, the master leaves and disconnects, then continues in offline
			// mode.
			if ( (PhotonNetwork.isMasterClient) && PhotonNetwork.playerList.Length < 2 ) {
				
				D.Log("Only one networkplayer found so disconnecting from photon");
				
				if (PhotonNetwork.room != null) {
					PhotonNetwork.LeaveRoom();
				}
				
				PhotonNetwork.Disconnect();
				while (PhotonNetwork.connectionState != ConnectionState.Disconnected)  {
					yield return null;
				}
				
				PhotonNetwork.offlineMode = true;
				
			} else if (PhotonNetwork.isMasterClient) {
				
				// Hides the room from room lists once the match starts.
				PhotonNetwork.room.visible = false;

			}
			
			// Stops sending and processing incoming messages while the level loads; both are
			// turned back on only after the load and two more frames.
			PhotonNetwork.SetSendingEnabled(0, false);
			PhotonNetwork.isMessageQueueRunning = false;
			
		}
		
		
		// On a rematch, connectionList is kept as it is and only the per-round reset below runs.
		if (!reMatch) {
			
			int countTeamA 				= 0;
			int countTeamB 				= 0;
			int nextTeam 				= 2;
			
			for (int ct=0; ct<colsTaken.Length; ct++) {
				colsTaken[ct] = false;
			}
			
			GameManager.connectionList.Clear();

			int index = 0;
			
			foreach (KeyValuePair<int, ConnectionDetails> cd in GameManager.preConnectionList) {
			
				cd.Value.pIndex 	= index;
				
				if (cd.Value.pTeam == 0) {
					
					countTeamA++;
					
				} else {
					
					countTeamB++;
					
				}
				
				GameManager.connectionList.Add(index++, cd.Value);

			}
			
			// Tie-break team for the AI fill below: team 1 if team A has more members, otherwise
			// team 0.
			if (countTeamA > countTeamB) {
				nextTeam = 1;
			} else {
				nextTeam = 0;
			}
		
			yield return null;
			
			foreach (KeyValuePair<int, ConnectionDetails> cd in GameManager.connectionList) {
			
				// Finds the local player's own entry by its PhotonPlayer and records it and its
				// index in GameManager.
				if (PhotonNetwork.player == cd.Value.pNetworkPlayerID) {
					GameManager.connectionDetails 	= cd.Value;
					GameManager.m_playerid 			= cd.Value.pIndex;
				}
				
				cd.Value.pAI 						= false;
				
				if (cd.Value.pColorIndex >= 0 && cd.Value.pColorIndex < colsTaken.Length) {
					colsTaken[cd.Value.pColorIndex] 	= true;
				}

			}	
			
			yield return null;
			
			if (GameManager.settings.opt_playMode == PlayModes.Mayhem && GameManager.settings.opt_networkFillAI) {
				
				int count 	= GameManager.connectionList.Count;
				
				// Adds AI entries from the current count up to the player limit; 3 humans with a
				// limit of 6 give AI at indices 3, 4 and 5.
				for (int ai_loop = count; ai_loop < GameManager.settings.opt_numNetworkPlayers; ai_loop++) {
					
					ConnectionDetails c 		= new ConnectionDetails();
					
					c.pName 					= string.Format("{0} [AI]", aiNames[GameManager.connectionList.Count]);
					c.pDeviceID 				= "N/A";
					
					c.pAI 						= true;
					
					c.pCountry 					= "*";
					
					c.pPlatform 				= emptyFlag;
					c.pFlag 					= emptyFlag;
					
					c.pIndex 					= ai_loop;

					c.pStyle					= 0;
					
					// Without teams, each AI takes the lowest free colour; if every colour is
					// taken, the scan logs an error, wraps to 0 and keeps yielding frames.
					if (GameManager.settings.opt_playMode != PlayModes.Mayhem || (GameManager.settings.opt_playMode == PlayModes.Mayhem && !GameManager.settings.opt_teams)) {
						
						int r 			= 0;
						while (colsTaken[r]) {
							
							r++;
							
							if (r == colsTaken.Length) {
								Debug.LogError("LOOPED COLOR CHOICE FOR "+c.pName);
								r 	= 0;
							}
							
							yield return null;
						}
						
						colsTaken[r] 	= true;
						c.pColorIndex 	= r;
						c.pTeam 		= c.pIndex;
						
					} else {
						
						// AI joins the smaller team; on a tie it takes nextTeam, which then flips.
						// With A=2, B=1 and nextTeam 1: index 3 goes to team 1 (B=2), index 4 ties
						// and gets team 1, index 5 ties and gets team 0, since tie counts are not
						// incremented.
						if (countTeamA > countTeamB) {
							
							c.pTeam 	= 1;
							countTeamB++;
							
						} else if (countTeamA < countTeamB) {
							
							c.pTeam 	= 0;
							countTeamA++;
							
						} else {
							
							c.pTeam 	= nextTeam;
							nextTeam++;
							if (nextTeam > 1) nextTeam = 0;
							
						}
						
						// In team games an AI's colour index is its team number.
						c.pColorIndex 	= c.pTeam;
						
					}
					
					c.pPlayerID 		= ai_loop;
					// AI entries belong to the client that ran this fill.
					c.pNetworkPlayerID 	= PhotonNetwork.player;
					
					GameManager.connectionList.Add( c.pIndex, c );
					
				}

			} else {

				D.Log("NO FILL AI SPOTS");

			}
			
			// Emptied so the next lobby starts from no entries.
			GameManager.preConnectionList.Clear();
			
		}
		
		// The local player's colour becomes its team number, 0 or 1.
		if (GameManager.settings.opt_playMode == PlayModes.Mayhem && GameManager.settings.opt_teams) {
			GameManager.connectionDetails.pColorIndex = GameManager.connectionDetails.pTeam;
		}

		// Per-round reset, done on rematch too: score, bonus, spawns and ready flag are cleared,
		// and lives go back to 10.
		foreach (KeyValuePair<int, ConnectionDetails> cd in GameManager.connectionList) {
			
			cd.Value.pScore 		= 0;
			cd.Value.pBonus 		= 0;
			cd.Value.pLives 		= 10;
			cd.Value.pPlayersSpawned = 0;
			cd.Value.pReady 		= false;
				
			cd.Value.pAgentsKilledScore.Clear();
			
			if (cd.Value.pAI) {
				
				// AI names are rebuilt from the index, so they match aiNames by slot.
				cd.Value.pName 		= string.Format("{0} [AI]", aiNames[cd.Value.pIndex]);
				cd.Value.pDeviceID 	= "N/A";
				
				cd.Value.pCountry 	= "*";
				
				cd.Value.pPlatform 	= emptyFlag;
				cd.Value.pFlag 		= emptyFlag;
				
				cd.Value.pStyle 	= 0;
				
			}
			
			// In team games, other players' colours depend on the local player's team: if it is 0,
			// teammates get 8 and opponents 1; if it is 1, opponents get 0 and teammates 9.
			if (GameManager.settings.opt_playMode == PlayModes.Mayhem && GameManager.settings.opt_teams) {
				
				if (cd.Value.pIndex != GameManager.connectionDetails.pIndex) {
					
					if (GameManager.connectionDetails.pTeam == 0) {
						
						if (cd.Value.pTeam == 0) {
							cd.Value.pColorIndex = 8;
						} else if (cd.Value.pTeam == 1) {
							cd.Value.pColorIndex = 1;
						}
					
					} else if (GameManager.connectionDetails.pTeam == 1) {
						
						if (cd.Value.pTeam == 0) {
							cd.Value.pColorIndex = 0;
						} else if (cd.Value.pTeam == 1) {
							cd.Value.pColorIndex = 9;
						}
						
					}

				} 
				
			} else {
				
				// Without teams, each player's team equals its index, so nobody shares a team.
				cd.Value.pTeam = cd.Value.pIndex;
				
			}
			
			cd.Value.SetMaterials();
			
			D.Log(cd.Value.pIndex+". "+cd.Value.pName+"  Team:"+cd.Value.pTeam+"  Col:"+cd.Value.pColorIndex);
			
		}
		
		GameManager.GameState 		= State.None;
		
		yield return null;
		yield return null;
		
		// A bare name like "Forest" becomes "_Level_Forest"; a name that already contains "_Level"
		// is used as given.
		if (level.Contains("_Level")) {
			Application.LoadLevel(level);
		} else {
			Application.LoadLevel("_Level_"+level);
		}
		
		yield return null;
		yield return null;

		PhotonNetwork.isMessageQueueRunning = true;
		PhotonNetwork.SetSendingEnabled(0, true);

	}
	
	/// <summary>
	/// Adds a chat entry, with its display row estimate and swatch colour, and grows messageLength
	/// by two plus those rows.
	/// </summary>
	[RPC]
	public void AddChatItem(PhotonPlayer player, string nm, string item, int col) {

		ChatItem c 				= new ChatItem();
		
		c.playerID 				= player;

		c.message 				= item;
		c.name 					= nm;
		
		c.rows 					= CountChars(item);
		
		// Indices outside the swatch array fall back to white.
		c.color 				= (col >= 0 && col < unitColorSwatches.Length) ? unitColorSwatches[col] : Color.white;
		
		chatList.Add(c);

		messageLength += 2 + c.rows;

		c = null;
		
	}
	
	/// <summary>
	/// Estimates display rows: one per newline, plus each line's length divided by 35 with integer
	/// division. "hi\nyo" gives 1, while a single line of 80 characters gives 2 and one of 10 gives
	/// 1.
	/// </summary>
	public int CountChars(string source) {
		
		string[] items	= source.Split("\n"[0]);
		
		int count		= items.Length-1;
		
		if (items.Length > 1) {
			
			foreach (string item in items) {
				count 	+= Mathf.Max(0, Mathf.RoundToInt(item.Length/35));
			}
			
		} else {
			count += Mathf.Max(1, Mathf.RoundToInt(source.Length/35));
		}
		
		return count;
	}
	
	/// <summary>
	/// Applies a target only to an entry that has a base transform, storing it there and forwarding
	/// it by SendMessage; unknown ids are only logged.
	/// </summary>
	[RPC]
	public void SendTeamTarget(int id, int target, int from) {
		
		if (GameManager.connectionList.ContainsKey(id)) {
		
			if (GameManager.connectionList[id].pBaseTransform != null) {
			
				GameManager.connectionList[id].pCurrentTarget = target;
			
				GameManager.connectionList[id].pBaseTransform.SendMessage("SetCurrentTargetNetwork", target);
				
			}
			
		} else {
			
			D.Log("**NO connectionList : "+id);
			
		}
		
	}
	
	/// <summary>
	/// Stops Photon's networking thread; in game setup the error stays on screen as a message,
	/// otherwise the game returns to the menu.
	/// </summary>
	void OnFailedToConnectToPhoton(){
		
		D.Log("FAILED TO CONNECT TO PHOTON");
		
		GameManager.internetIssues = true;
		
		PhotonNetwork.networkingPeer.StopThread();
		
		if (GameManager.GameState == State.GameSetup) {
		
			networkMessage 	= "FAILED TO CONNECT TO THE PHOTON GAME SERVERS";
			
		} else {
			
			GameManager.GameState = State.Menu;
			
		}
		
	}

	void OnPhotonCreateRoomFailed() {
		
		D.Log("Failed to create room!");
		
	}
	
	void OnPhotonJoinGameFailed() {
		
		D.Log("Failed to connect to the room, back to lobby!");

	}
	
	void OnPhotonJoinRoomFailed() {
		
		D.Log("Failed to connect to private room, back to lobby!");
		
		GameManager.joiningPrivateRoomFailed 			= true;
		// Paired with joiningPrivateRoomFailed, which JoinGame also sets through this handler when
		// the room is missing.
		GameManager.joiningPrivateRoomFailedTimer 		= 3;
		GameManager.joiningPrivateRoom 				= false;
		
	}
	
	/// <summary>
	/// Reads the type, teams, numPlayers and fillAI properties that CreateNewGameGo wrote, so a
	/// room missing any of them throws here.
	/// </summary>
	void OnJoinedRoom() {
		
		chatList.Clear();
		
		string gm 		= PhotonNetwork.room.customProperties["type"].ToString();
		
		GameManager.settings.opt_teams 				= (PhotonNetwork.room.customProperties["teams"].ToString() == "1");
		GameManager.settings.opt_numNetworkPlayers 	= System.Convert.ToInt32(PhotonNetwork.room.customProperties["numPlayers"].ToString());
		GameManager.settings.opt_networkFillAI 		= (PhotonNetwork.room.customProperties["fillAI"].ToString() == "1");
		
		if (gm == "skirmish") {
			
			D.Log("->Joined Skirmish Mode Game");
			
			GameManager.settings.opt_playMode 		= PlayModes.Skirmish;
			GameManager.settings.opt_versus 		= Versus.Human;
			GameManager.GameState 					= State.LobbySkirmish;
		
		} else if (gm == "mayhem") {
			
			D.Log("->Joined Mayhem Mode Game - Players: "+GameManager.settings.opt_numNetworkPlayers+" Teams: "+GameManager.settings.opt_teams +"  Fill AI: "+GameManager.settings.opt_networkFillAI);
			
			// Buffered, so players who join later also see this join message.
			photonView.RPC("AddChatItem", PhotonTargets.AllBuffered, PhotonNetwork.player, GameManager.settings.opt_playername, string.Format("{0} JUST JOINED THE GAME.", GameManager.settings.opt_playername), GameManager.settings.opt_colorMan1);
			
			GameManager.settings.opt_playMode 		= PlayModes.Mayhem;
			
			GameManager.GameState 					= State.LobbyMayhem;
			
			// Only the master picks start positions; the others receive them through the buffered
			// SetPositions.
			if (PhotonNetwork.isMasterClient) {
				StartCoroutine( RandomisePositions() );
			}
			
		}
		
		// Buffered to all, including this client, so every client, even those joining later,
		// builds the same lobby entry.
		photonView.RPC("AddPlayer", PhotonTargets.AllBuffered, PhotonNetwork.player );
		
	}
	
	void OnPhotonPlayerDisconnected(PhotonPlayer player) {
		
		if ( (GameManager.settings.opt_playMode == PlayModes.Mayhem) && (GameManager.GameState == State.LobbyMayhem) ) {
			
			D.Log("Disconnected from MAYHEM Lobby");
			
			// Removes the entry with the same ID-minus-one key that AddNetworkPlayer used, without
			// its clamp.
			if ( GameManager.preConnectionList.ContainsKey(player.ID-1) ) {
				
				GameManager.preConnectionList.Remove(player.ID-1);
				
			} else {
				
				D.Log("Cant find Dick "+(player.ID-1)+" to delete!!!!");
				
			}
			
			if (PhotonNetwork.isMasterClient) {
				
				// The master clears the leaver's buffered RPCs, so later joiners do not receive
				// its AddPlayer or chat calls.
				PhotonNetwork.RemoveAllBufferedMessages(player);
				
			}
			
		}
		
	}
	
	void OnMasterClientSwitched(PhotonPlayer newMasterClient) {
		
		// The client that becomes master tells the running level to start the AI, if a level is
		// set.
		if ( (PhotonNetwork.isMasterClient) && (gameLevel != null) ) {
			
			gameLevel.SendMessage("ActivateAIBrain");
			
		}
		
	}
	
	void OnPhotonPlayerConnected(PhotonPlayer player) {
		
		audio.Play();
		
	}
	
	void OnReceivedRoomList() {
		
		ProcessRoomsList();
	
	}

	void OnReceivedRoomListUpdate() {
		
		D.Log("got room list update");
		
		ProcessRoomsList();
		
	}
	
	public List<RoomInfo> roomListSkirmish = new List<RoomInfo>();
	public List<RoomInfo> roomListMayhem = new List<RoomInfo>();
	
	/// <summary>
	/// Rebuilds both lists from scratch on each update; names with neither marker are dropped, and
	/// a name with both goes to skirmish.
	/// </summary>
	void ProcessRoomsList() {
		
		roomListSkirmish.Clear();
		roomListMayhem.Clear();
		
		foreach (RoomInfo game in PhotonNetwork.GetRoomList()) {
			
			if (game.name.Contains("@@S")) {
				
				roomListSkirmish.Add(game);
				
			} else if (game.name.Contains("@@M")) {
				
				roomListMayhem.Add(game);
				
			}
			
		}
		
	}
	
	/// <summary>
	/// Running total of chat rows, grown by AddChatItem.
	/// </summary>
	public int messageLength;
	public string networkMessage = string.Empty;
	
	public string nameOfHost = string.Empty;
	
	public List<ChatItem> chatList = new List<ChatItem>();
	
	#region HELPER FUNCTIONS
	
	private int lastLevelPrefix	= 0;
	
	/// <summary>
	/// Returns the parsed value only when it lies in [0, length); "12" with length 10, or any
	/// non-number, gives the fallback.
	/// </summary>
	private int ParseIndex(string s, int length, int fallback) {
		int v;
		if (int.TryParse(s, out v) && v >= 0 && v < length) {
			return v;
		}
		return fallback;
	}
	
	#endregion
	
}
