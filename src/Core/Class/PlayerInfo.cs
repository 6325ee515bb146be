using System;
using System.Collections.Generic;
using UnityEngine;

namespace Core.Class
{
  /// <summary>
  /// This is the class that contains all the player data that is used to be saved on the server.
  /// </summary>
  [Serializable]
  public class PlayerInfo
  {
    /// <summary>
    /// Serialized as it stands to keep the player's data on the server.
    /// </summary>
    public ArenaPlayer.ArenaPlayerInfo info;
    public List<ArenaPlayer.ArenaPlayerDefender> defenders;
    public Dictionary<string, int> stats;
  }
}
