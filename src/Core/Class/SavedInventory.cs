/*
 * Serializable inventory made of currency counters and string-keyed count tables; the constructor
 * sets up a starting state.
 */
using System;
using System.Collections.Generic;

namespace Core.Class
{
[Serializable]
public class SavedInventory
{
    public int gold;
    public int gems;
    public int honor;
    public int towerCoins;
    public int energy;
    public int maxEnergy;
    public int arenaTickets;
    public int maxArenaTickets;
    public int social;
    public int quickKey;

    public Dictionary<string, int> tokens;

    public Dictionary<string, int> cubes;

    public Dictionary<string, int> crystals;

    public Dictionary<string, int> artefacts;

	/// <summary>
	/// social and quickKey are not set here, so they start at 0; energy starts full at 20 of 20.
	/// </summary>
	public SavedInventory()
	{
        this.gold = 4000;
        this.gems = 0;
        this.honor = 0;
        this.towerCoins = 0;
        this.energy = 20;
        this.maxEnergy = 20;
        this.arenaTickets = 0;
        this.maxArenaTickets = 4;

        this.crystals = new Dictionary<string,int>();
        this.tokens = new Dictionary<string, int>();
        this.cubes = new Dictionary<string, int>();
        this.artefacts = new Dictionary<string, int>();

        // Only the cube table is seeded, with five zero-count keys; the other tables start empty,
        // and adding to a new dictionary cannot hit a duplicate key.
        cubes.Add("XRed", 0);
        cubes.Add("XGreen", 0);
        cubes.Add("XBlue", 0);
        cubes.Add("XDark", 0);
        cubes.Add("XLight", 0);
	}
}
}
