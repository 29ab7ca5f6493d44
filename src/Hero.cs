/*
 * Holds the hero's items, money, climb force and missions as plain fields that the save
 * serializes. Items sit in a fixed array built once in the constructor, while missions are added
 * as they are first named.
 */
using System.Collections.Generic;

public class Hero
{
    // One item per ItemName value, indexed by (int)ItemName.
    public Item[] items;
    public int money = 0;
    public float climbForce = 0f;
    public float climbForceMax = 0f;
    public List<Mission> missions = new List<Mission>();

    public Hero()
    {
        // Sized from the enum count, so with ItemName's twelve values 0 to 11 every (int) cast is
        // a valid index.
        items = new Item[System.Enum.GetValues(typeof(ItemName)).Length];
        for (int i = 0; i < items.Length; i++)
        {
            items[i] = new Item();
        }
    }

    public void EnableItem(ItemName item)
    {
        items[(int)item].enabled = true;
    }

    public void EnableMission(string name)
    {
        GetMission(name).enabled = true;
    }

    /// <summary>
    /// An unknown name adds a mission that is done but not enabled.
    /// </summary>
    public void MissionComplete(string name)
    {
        GetMission(name).done = true;
    }

    // The mission of that name, added when absent.
    Mission GetMission(string name)
    {
        foreach (Mission m in missions)
        {
            if (m.name == name)
            {
                return m;
            }
        }
        Mission mission = new Mission();
        mission.name = name;
        missions.Add(mission);
        return mission;
    }
}
