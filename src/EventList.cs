/*
 * Keeps the list of event items read from JSON. Each item has display widgets and a Definition
 * giving its type, its start time, its length in days and its level gates. Items can be found by
 * index, by exact name, or by name ignoring case. GetMissionInfo2 turns an "event-name-index" key
 * into one of an event's missions. IsEventActive and TimeLeft combine the start time and length
 * with the save game and the app clock. A failed or empty load leaves an empty list rather than
 * null.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Core;
using Core.Class.Chapters;

public class EventList
{
    [Serializable]
    public class ShopInfo
    {
        public string file;
    }

    public enum EventClass
    {
        minimap,
        info,
        cosmus,        
    }

    [Serializable]
    public class Definition
    {
        public EventClass type = EventClass.info;
        /// <summary>
        /// Read as a whole number in the same units as len days turned into seconds. A non-numeric
        /// value makes both Try methods return false.
        /// </summary>
        public string startTime = "0";
        /// <summary>
        /// Length in days.
        /// </summary>
        public int len;
        public int requireLevel;
        /// <summary>
        /// Only values above 1 hide a minimap event, and only until the player reaches that level.
        /// </summary>
        public int hiddenUntilLevel;

        public ChapterMission[] missions;

        public Definition()
        {
        }

        public bool TryGetTimeOut(out long timeOut)
        {
            timeOut = 0;
            if (Int64.TryParse(startTime, out timeOut))
            {
                // len is in days: startTime "1000" with len 2 gives 1000 + 172800 = 173800.
                timeOut = timeOut + len * 60 * 60 * 24;
                return true;
            }
            return false;
        }
        public bool TryGetStartTime(out long timeStart)
        {
            timeStart = 0;
            if (Int64.TryParse(startTime, out timeStart))
            {                
                return true;
            }
            return false;
        }
    }

    [Serializable]
    public class Item
    {
        //ITEM INFO
        public bool enabled = true;
        public string name;
        
        public int order;
        public bool debug;
        public string closeQuestion;
        public bool isTemporalOffer;
        public bool hidden;


        public UI_Text header;
        public List<UI_Widget> widgets;

        //TYPE OF EVENT, and the settings
        public Definition definition;

        // ICON
        public string showIcon;
    }

    /// <summary>
    /// Null until a load, LoadSingle or Add. Failed loads set an empty list instead.
    /// </summary>
    private List<Item> _data;
    public string md5;

    public EventList()
    {
        this.md5 = "0";
    }
    
    internal int Count()
    {
        if (_data == null)
            return 0;

        return _data.Count;
    }

    public Item Get(int id)
    {
        if (_data == null)
            return null;

        return Util.TryGetValue<Item>(_data, id);
    }

    /// <summary>
    /// Exact, case-sensitive match over every item. GetByName instead ignores case and skips items
    /// without a definition.
    /// </summary>
    public Item Get(string uid)
    {
        if (_data == null)
            return null;
        foreach (Item item in _data)
        {
            if (item.name.CompareTo(uid) == 0)
            {
               return item;
            }
        }
        return null;
    }

    /// <summary>
    /// True if any cosmus event has time left. It is also true if any minimap event is unlocked by
    /// level, has a next open day of 0 or more in the save game, and has time left. Time left is
    /// read through App.getEvents().
    /// </summary>
    public bool IsEventActive()
    {
        bool result = false;
        if (_data == null)
            return result;

        if (App.getSaveGame() == null)
            return result;

        foreach (Item item in _data)
        {
            if (item.definition == null)
            {
                continue;
            }
            
            //COSMOS
            if (item.definition.type == EventClass.cosmus)
            {
                if (App.getEvents().TimeLeft(item.name) >0)
                {
                    result = true;
                }
            }

            //RAIDS
            if (item.definition.type == EventClass.minimap)
            {
                //CHECK HIDDEN UNTIL X LEVEL
                if (item.definition.hiddenUntilLevel > 1)
                {
                    if (item.definition.hiddenUntilLevel > App.getSaveGame().getPlayerLevel())
                    {
                        continue;
                    }
                }
                if (App.getSaveGame().getEventNextOpenDay(item.name) >=0)
                {
                    if (App.getEvents().TimeLeft(item.name) > 0)
                    {
                        result = true;
                    }
                }
            }

            
        }

        return result;
    }
    
    public bool LoadFromFile(string filename)
    {
        string text = Util.LoadBundledText(filename);
        if (text == null)
            return false;
        return Load(text, null);
    }

    /// <summary>
    /// Replaces the list with just this item, or with an empty list when it is null. md5 is left as
    /// it was.
    /// </summary>
    public bool LoadSingle(EventList.Item myItem)
    {
        this._data = new List<Item>();
        if (myItem != null)
        {
            this._data.Add(myItem);
        }

        return true;
    }

    public void Add(EventList.Item myItem)
    {
        if (this._data == null) this._data = new List<EventList.Item>();
        this._data.Add(myItem);
    }

    public void Sort()
    {
        if (_data == null)
            return;

        // Items with a higher order sort first.
        _data.Sort(delegate (EventList.Item x, EventList.Item y)
        {
            return y.order.CompareTo(x.order);
        });
    }


    public bool Load(string json, string _md5 = null)
    {
        // Empty input still leaves a usable empty list, but reports failure and keeps md5.
        if (json == null || json == string.Empty)
        {
            this._data = new List<Item>();
            return false;
        }
        try
        {
            this._data = Core.Util.JSON_Deserialize< List<Item> >(json);

            if (_data != null)
            {
                UnityEngine.Debug.Log("<b><color=green>Events - Loaded</color></b>\nFound: " + _data.Count);
            }
        }
        catch (System.Exception ex)
        {
            UnityEngine.Debug.LogError("Error with the Event List:\n" + ex.ToString());

            this._data = new List<Item>();
            return false;            
        }

        md5 = Core.Util.CalculateHASH(_md5, json);

        return true;
    }

    public ChapterMission GetMissionInfo(string eventName, int levelID)
    {
        for (int i = 0; i < _data.Count; i++)
        {
            if (_data[i] == null)
                continue;
            if (_data[i].definition == null)
                continue;
            if (_data[i].definition.missions == null)
                continue;

            if (string.Compare(_data[i].name, eventName, true) == 0)
            {
                // The first item whose name matches, ignoring case, decides the result. An
                // out-of-range levelID gives null rather than trying later items.
                return Core.Util.TryGetValue(_data[i].definition.missions, levelID);
            }
        }

        return null;        
    }

    public ChapterMission GetMissionInfo2(string fullMissionKey)
    {
        if (string.IsNullOrEmpty(fullMissionKey))
        {
            return null;
        }
        string[] pieces = fullMissionKey.Split('-');
        if (pieces.Length < 3)
        {
            return null;
        }
        //EXAMPLE:  event-goldcave-1
        if (pieces[0] != "event")
        {
            return null;
        }
        int num;
        if (Int32.TryParse(pieces[2], out num))
        {            
            // "event-goldcave-1" asks the goldcave event for mission index 1. Any pieces after the
            // third are ignored.
            return GetMissionInfo(pieces[1], num);
        }
        return null;
        
    }

    internal Item GetByName(string eventName)
    {
        if (_data == null)
            return null;

        for (int i=0; i < _data.Count; i++)
        {
            if (_data[i] == null)
                continue;
            if (_data[i].definition == null)
                continue;
            
            if (string.Compare(_data[i].name, eventName, true) == 0)
            {
                return _data[i];
            }
        }
        return null;
    }

    internal string GetHeader(string eventName)
    {
        EventList.Item eventdata = GetByName(eventName);
        if (eventdata != null)
        {            
            return eventdata.header.getLanguage();
        }

        return string.Empty;
    }

    internal long TimeLeft(string eventName)
    {
        EventList.Item eventdata = GetByName(eventName);
        long timeOut;

        if (eventdata != null && eventdata.definition != null)
        {            
            if (eventdata.definition.TryGetTimeOut(out timeOut))
            {
                return Core.App.getTime().SecondsTo(timeOut);
            }
        }

        // -1 means the event is missing or has no parsable start time. IsEventActive only counts
        // values above 0, so it treats this as not active.
        return -1;
    }
}
