/*
 * Plain data holders: a tower's target, waypoint path and team, and a spawner with its sniper
 * spawn points.
 */
using UnityEngine;
using System.Net.Sockets;
using System.Collections.Generic;

public class TowerPath
{
    public Transform target;
    public Vector3[] path;
    public int index;
    public bool ally;
    public int teamID;

    public TowerPath()
	{
        target = null;
        path = null;

        // index and teamID start at 99, not 0.
        index = 99;
        ally = false;
        teamID = 99;
    }
}

public class sniperLocation
{
    public Transform spawner;
    public List<Transform> sniperSpawns;
}
