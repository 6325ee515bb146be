using Core.Class.Heroes;

using System;
using System.Collections.Generic;

using UnityEngine;


using Core.Class.SaveGame;

namespace Core.Class
{
	[Serializable]
	public class ArenaPlayer
	{
		public Data data;

		/// <summary>
		/// Season divisions, as indexes of ArenaPlayerInfo.badges (division 0 is the top one).
		/// </summary>
		public enum season_division_keys
		{
			GOLD = 0,
			SILVER = 1,
			BRONZE = 2
		}
		
		#region Methods

		public ArenaPlayer(string json)
		{
			data = new Data();
			if (json != null)
			{
				Load(json);
			}
		}
		/// <summary>
		/// load a string (json) and parse it to Core.Class.ArenaPlayer class
		/// </summary>
		public bool Load(string json)
		{
			try
			{
				// When parsing fails, data becomes null and most getters would then throw; this
				// one does not check for null.
				data = Util.JSON_Deserialize<Data>(json);
			}
			catch (Exception)
			{
				data = null;
				return false;
			}

			return true; //everything went fine
		}
		/// <summary>
		/// attempt to find the match against [rivalID]
		/// </summary>
		public MatchData FindRivalMatch(string rivalID)
		{
			// Throws if matches is still null, which is how the Data constructor leaves it until a
			// default server reply fills it.
			foreach (MatchData opponent in data.matches)
			{
				if (opponent.info.userID == rivalID)
				{
					return opponent;
				}
			}

			//not found
			return null;
		}
		/// <summary>
		/// Gets this [rival] list of Defenders
		/// </summary>
		public List<ArenaPlayerDefender> getRivalDefenders(ArenaPlayerInfo rival)
		{
			List<ArenaPlayerDefender> result;
			data.rivalDefenders.TryGetValue(rival.userID, out result);
			return result;
		}

		public List<ArenaPlayerDefender> getRivalNPCDefenders(string npcID)
		{
			List<ArenaPlayerDefender> result = null;

			if (data.npcs == null)
			{
				return null;
			}

			foreach (ArenaNPCRival npc in data.npcs)
			{
				// Only the first NPC with a matching key is used; it counts only after a RIVALNPC
				// reply has set initialized.
				if (npc.key.CompareTo(npcID) == 0)
				{
					if (npc.initialized)
					{
						result = npc.defenders;
					}

					break;
				}
			}

			return result;
		}
		/// <summary>
		/// Clears all defenders downloaded.
		/// uses this when going back to main menu.
		/// </summary>
		public void clearRivalDefenders()
		{
			if (data == null)
				return;

			if (data.rivalDefenders == null)
			{
				return;
			}

			data.rivalDefenders.Clear();
		}
		public int GetNextMatchsUpdate()
		{
			return data.nextUpdateTS;
		}
		/// <summary>
		/// Gets this players MMR (Matchmaking rating)
		/// </summary>
		public int GetMMR()
		{
			if (data.info == null) return 0;
			return data.info.mmr;
		}
		/// <summary>
		/// Gets arena rank certified by this class type.
		/// </summary>
		public List<ArenaPlayerInfo> GetRankingByClass(RankType rt)
		{
			List<ArenaPlayerInfo> rank = null;
			data.cachedRanking.TryGetValue(rt, out rank);
			// The empty list returned for a missing class is not stored in the cache.
			if (rank == null) rank = new List<ArenaPlayerInfo>();
			return rank;
		}
		public void SetRankingByClass(RankType rt, List<ArenaPlayerInfo> newRanking)
		{
			data.cachedRanking[rt] = newRanking;
		}
		public ArenaPlayerHistory GetLog()
		{
			return data.logs;
		}

		public int GetArenaDefenses()
		{
			if (data == null) return 0;
			if (data.logs == null) return 0;
			if (data.logs.defenses == null) return 0;
			return data.logs.defenses.Count;
		}

		public void SetLog(ArenaPlayerHistory log)
		{
			try
			{
				// checa se tem logs de defesa, caso contrário, zera mion the seen
				if (
					log != null && log.defenses != null
					&& log.defenses.Count == 0
					&& PlayerPrefs.HasKey(Constants.PLAYER_PREFS_SEEN_DEFENSES)
					&& PlayerPrefs.GetInt(Constants.PLAYER_PREFS_SEEN_DEFENSES) > 0
				)
				{
					PlayerPrefs.SetInt(Constants.PLAYER_PREFS_SEEN_DEFENSES, 0);
					PlayerPrefs.Save();
				}
			}
			catch(System.Exception)
			{

			}

			data.logs = log;
		}

		public List<ArenaNPCRival> GetNPCRivals()
		{
			return data.npcs;
		}

		public void SetNPCRivals(List<ArenaNPCRival> npcs)
		{
			// Every rival is marked not loaded, so its defenders count as unknown until a RIVALNPC
			// reply fills them in.
			data.npcs = npcs;
            //cria a key mesmo se o npc nao tem definders
            foreach (ArenaNPCRival rival in data.npcs)
            {
                rival.initialized = false;
            }
		}

		/// <summary>
		/// Updates this player arena data according to the refreshed data from the server.
		/// </summary>
		public void applyServerRewards(ServerRewards serverRewards)
		{
			if (serverRewards == null)
			{
				return;
			}

		    ArenaPlayer.Data serverArena = serverRewards.arena;

		    if (serverArena == null)
		    {
		        return;
		    }

            // League status is taken from any reply that has one, whatever its tag.
            if (serverArena.leagueStatus != null)
		    {
		     	data.leagueStatus = serverArena.leagueStatus;
		    }

            switch (serverArena.serverTag) //Where this data comes from?
			{
				case "UPDATEMATCH":
				{
					//update also our match table.
					if (serverArena.matches != null)
					{
						// Only the first match of the reply is used; an empty list would throw
						// here.
						MatchData currentMatch = serverArena.matches[0];

						if (currentMatch != null && currentMatch.info != null)
						{
							String rivalID = currentMatch.info.userID;

							// This rival id is compared against the tutorial's season step, and
							// the result is passed on as win or not win.
							if (rivalID.CompareTo("john_doe") == 0)
							{
								if (!App.getTutorialManager().TutorialStepCompleted(TutorialManager.MainSteps.ArenaSeasonInfo))
								{
									App.getTutorialManager().setSeasonMsg(currentMatch.result.CompareTo("W") == 0);
								}
							}

							MatchData myMatch = FindRivalMatch(rivalID);
							if (myMatch != null)
							{
								Debug.Log("Found! Updating Match data for rival\n = " + rivalID);
								// Only info, logID and result are copied; the other match fields
								// stay as they were locally.
								myMatch.info = currentMatch.info;
								myMatch.logID = currentMatch.logID;
								myMatch.result = currentMatch.result;
							}
						}
					}
					break;
				}
				case "RIVAL":
				{
					// Throws if serverArena.info is null.
					data.rivalDefenders[serverArena.info.userID] = serverArena.defenders;
					break;
				}
                case "RIVALNPC":
                {
					if(serverArena.npcs != null)
					{
						if(data.npcs == null)
						{
							break;
						}
						if(serverArena.npcs.Count == 0)
						{
							break;
						}

						bool exists = false;

						foreach(var npc in data.npcs)
						{
							// Every NPC with a matching key is updated. If none matches, the
							// server entry is added as it came, with its own initialized flag.
							if(npc.key.CompareTo(serverArena.npcs[0].key) == 0)
							{
								exists = true;
								npc.defenders = serverArena.npcs[0].defenders;
                                npc.initialized = true;
							}
						}

						if(!exists)
						{
							data.npcs.Add(serverArena.npcs[0]);
						}
					}

					break;
                }
                case "SAFE":
                {
                    // serverArena.info is used without a null check.
                    if (this.data.info != null && serverArena.info.safeInfo != null)
                    {
                        this.data.info.safeInfo = serverArena.info.safeInfo;
                        Debug.Log("Update Safe Info.\n");
                    }
                    break;
                }
				default:
				{
					//initialize struct members
					if (serverArena.info != null)
					{
						data.info = serverArena.info;
					}

					if (serverArena.matches != null)
					{
						data.matches = serverArena.matches;
					}

					if (serverArena.rewards != null)
					{
						data.rewards = serverArena.rewards;
					}

					// Unlike the fields above, nextUpdateTS is always overwritten, even with a
					// zero from the server.
					data.nextUpdateTS = serverArena.nextUpdateTS;
					
					break;
				}
			} //switch(serverTag)
		}

		public ArenaPlayerSafe getSafe()
		{
			if(this.data == null || this.data.info == null)
			{
				return null;
			}

			return this.data.info.safeInfo;
		}

		public void clearArena()
		{
			data = new Data();
		}

		public String getSeasonDivision()
		{
			String result = string.Empty;

			if (this.data == null)
			{
				return result;
			}

			if (this.data.leagueStatus == null)
			{
				return result;
			}

			// A nonzero badge count in division 0 shows as "0"; otherwise the division is shown
			// from 1, so divisionID 2 shows as "3".
			if (this.data.leagueStatus.getBadges(0) > 0)
			{
				result = "0";
			}
			else
			{
				result = (this.data.leagueStatus.divisionID + 1).ToString();
			}

			return result;
		}

		public int getSeasonDivisionID()
		{
			int result = -1;
			if (this.data == null)
			{
				return -1;
			}

			if(this.data.leagueStatus == null)
			{
				return -1;
			}

			if (this.data.leagueStatus.getBadges(0) > 0)
			{
				result = 0;
			}
			else
			{
				result = this.data.leagueStatus.divisionID;
			}

			return result;
		}

		public int getDivisionTitles(int division)
		{
			int result = 0;
			if(this.data == null)
			{
				return result;
			}

			if(this.data.info == null)
			{
				return result;
			}

			if(this.data.info.badges == null)
			{
				return result;
			}

			result = Util.TryGetValue(this.data.info.badges, division);

			return result;
		}

		public int getSeasonID()
		{
			int result = 0;
			if (this.data == null)
			{
				return result;
			}

			if (this.data.leagueStatus == null)
			{
				return result;
			}

			return this.data.leagueStatus.seasonID;
		}


        #endregion

        #region Structures definition

        public ArenaPlayerLeagueStatus getLeagueStatus()
        {
            if (data == null)
            {
                return null;
            }

            return data.leagueStatus;
        }

        [System.Serializable]
        public class ArenaPlayerHistory
        {
            public Dictionary<string, ArenaPlayerHistoryDetail> defenses;
            public Dictionary<string, ArenaPlayerHistoryDetail> attacks;
        }

        [System.Serializable]
        public class ArenaPlayerHistoryDetail
        {
            public string arenaMatchID;
            public string rivalID;
            public string rivalAvatar;
            public string rivalName;
            public int rivalLevel;
            public string revengeResult;
            public int bountyHonor;
            public ArenaPlayerHistoryDetailClosure closed;
        }

        [System.Serializable]
        public class ArenaPlayerHistoryDetailClosure
        {
            public string result;
            public int gold;
            public int ts;
            public int score;
            public int honor;
        }

        [Serializable]
        public class ArenaPlayerInfo
        {
            public string userID;
            public string name;
            public int level;
            public int mmr;
            public int rank;
            public string avatar;
            public ArenaPlayerSafe safeInfo;
            public List<int> badges;
            public int emblemID;
            public bool isClan;
			private ArenaPlayerInfo()
			{
                isClan = false;
                emblemID = 0;
				name = "Mystery Hero";
				level = 1;
				mmr = 0;
				rank = 0;
				avatar = string.Empty;
			}
		}

        [Serializable]
        public class ArenaNPCRival
        {
            public bool initialized;
            public string key;
            public int level;
            public List<ArenaPlayerDefender> defenders;
            public List<RewardItem> rewards;
            public int levelRequired;
            public int cooldown;
        }

        /// <summary>
        /// Representa o safe no arena
        /// </summary>
        [Serializable]
        public class ArenaPlayerSafe
        {
            /// <summary>
            /// número de slots definido pela torre
            /// </summary>
            public int level;

            public int lastCollectTS; // server timestamp

            /// <summary>
            /// é usado para acesso no server, semelhante ao de batalha
            /// indica se o safe esta fechado(2), aberto(1) ou fechando(0)
            /// so serve para identificar se precisa ou nao chamar botao do modal
            /// </summary>
            public int fillStatus;
        }
        [Serializable]
        public class ArenaPlayerDefender
        {
            public String id;
            public SavedHeroInfo info;
        }

        /// <summary>
        /// Armazena status do player na liga (cada temporada muda)
        /// </summary>
        [Serializable]
        public class ArenaPlayerLeagueStatus
        {
            /// <summary>
            /// guarda a divisao atual
            /// </summary>
			public int divisionID;
            /// <summary>
            /// guarda a quantidade de disputas realizadas na divisao
            /// </summary>
			public int divisionMatchesPlayed;
            /// <summary>
            /// guarda a pontuacao obtida na divisao
            /// </summary>
			public int divisionScore;
            /// <summary>
            /// guarda o melhor resultado da temporada (divisão)
            /// </summary>
            public int bestDivisionID;
            /// <summary>
            /// guarda o total de gold acumulado na temporada por premio de fim de mes
            /// </summary>
			public int acumPrizes;
            /// <summary>
            /// guarda a quantidade de vitorias para cada divisao
            /// </summary>
			public List<int> seasonBadges;
            /// <summary>
            /// guarda o total de partidas realizadas na temporada
            /// </summary>
			public int seasonCount;
            /// <summary>
            /// identificador da temporada
            /// </summary>
			public int seasonID;
            /// <summary>
            /// contador regressivo para desenha a roleta do round de final de mes
            /// </summary>
			public float seasonDays;
            /// <summary>
            /// guarda o resultado das 5 ultimas disputas
            /// </summary>
			public List<String> lastResult;


			public ArenaPlayerLeagueStatus()
			{
				divisionID = 0;// inicia representando Bonze III
				divisionMatchesPlayed = 0;
				divisionScore = 0;
				seasonCount = 0;
				seasonID = 0;
				seasonDays = 0.0f;
				acumPrizes = 0;
                bestDivisionID = 0;
				seasonBadges = new List<int>();
				lastResult = null;
			}

			public ArenaPlayerLeagueStatus(ArenaPlayerLeagueStatus src)
			{
				// A null source copies the default values.
				if (src == null)
				{
					src = new ArenaPlayerLeagueStatus();
				}

				divisionID = src.divisionID;
				divisionMatchesPlayed = src.divisionMatchesPlayed;
				divisionScore = src.divisionScore;
				seasonCount = src.seasonCount;
				seasonID = src.seasonID;
				seasonDays = src.seasonDays;
				acumPrizes = src.acumPrizes;
                bestDivisionID = src.bestDivisionID;
                // Throws if src.seasonBadges is null, which can happen after deserializing.
                seasonBadges = new List<int>(src.seasonBadges);
				if (src.lastResult != null)
				{
					lastResult = new List<string>(src.lastResult);
				}
				else
				{
					lastResult = null;
				}
			}

            public int getBadges(int divisionID)
            {
                if (seasonBadges == null)
                {
                    return 0;
                }

                return Util.TryGetValue(seasonBadges, divisionID);
            }
            public int countBadges()
            {
                if (seasonBadges == null)
                {
                    return 0;
                }

                int result = 0;
                for(int i = 0; i < seasonBadges.Count; ++i)
                {
                    result += seasonBadges[i];
                }
                return result;
            }
            /// <summary>
            /// bestDivisionID and lastResult are not compared. Badge lists are compared only when
            /// both are not null.
            /// </summary>
            public bool IsDifferent(ArenaPlayerLeagueStatus o)
            {
                if (o == null)
                {
                    return true;
                }

                if (
                    divisionMatchesPlayed != o.divisionMatchesPlayed
                    || divisionID != o.divisionID
                    || divisionScore != o.divisionScore
                    || seasonCount != o.seasonCount
                    || seasonDays != o.seasonDays
                    || acumPrizes != o.acumPrizes
                    || seasonID != o.seasonID
                )
                {
                    return true;
                }

                if (seasonBadges != null && o.seasonBadges != null)
                {
                    if (seasonBadges.Count != o.seasonBadges.Count)
                    {
                        return true;
                    }

                    for (int i = 0; i < seasonBadges.Count; i++)
                    {
                        if (seasonBadges[i] != o.seasonBadges[i])
                        {
                            return true;
                        }
                    }
                }

                return false;
            }
        }

        #endregion
        #region Data struct
        [Serializable]
        public class Data
        {
            public ArenaPlayerInfo info;
            public List<ArenaNPCRival> npcs;
            public List<MatchData> matches;            
            public List<ArenaPlayerDefender> defenders;

            /// <summary>
            /// for now, it is always false
            /// </summary>
            public bool isNPC;

            //serverTag CanBe: 
            //RIVAL
            //UPDATEMATCH > Match updated by our defensive.
            public int nextUpdateTS;
            public string serverTag;
            
            public ArenaPlayerHistory logs;
			public List<ChestRewards> rewards;


		    /// <summary>
		    /// key: rivalID
		    /// </summary>
		    public Dictionary<string, List<ArenaPlayerDefender>> rivalDefenders;
		    public Dictionary<RankType, List<ArenaPlayerInfo>> cachedRanking;

			public ArenaPlayerLeagueStatus leagueStatus;

            public Data()
			{
				info = null;
				matches = null;
				defenders = null;
		        isNPC = false;
		        rivalDefenders = new Dictionary<string, List<ArenaPlayerDefender>>();
                npcs = new List<ArenaNPCRival>();
                cachedRanking = new Dictionary<RankType, List<ArenaPlayerInfo>>();
                logs = null;
			}
		}

		/// <summary>
		/// MatchData has no [Serializable] attribute, unlike the other types here.
		/// </summary>
		public class MatchData
		{
			public ArenaPlayerInfo info;
			public List<ArenaPlayerDefender> defenders;
			public bool isNPC;

			public int nextUpdateTS;
			public String logID;

			public int bountyHonor;

			/// <summary>
			/// W, D or L - D is NOT SUPPORTED ATM.
			/// </summary>
			public String result;
		}
		#endregion

	} //class ArenaPlayer


}
