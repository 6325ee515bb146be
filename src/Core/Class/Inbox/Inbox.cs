/*
 * Wraps a Data object, which holds a list of InboxItem entries. It offers lookups by uid, by key
 * and sub, or by pack message, plus adding and removing entries. Adding and removing set
 * Data.isDirty; isDirty reports the flag and UpToDate clears it. Load replaces the whole Data from
 * JSON.
 */
using System;
using System.Collections.Generic;

using UnityEngine;



namespace Core.Class.Inbox
{
    [Serializable]
    public class Inbox
    {

        private Data _data;

        /// <summary>
        /// With a null json, _data stays null. Among the methods shown, only exist and existPack
        /// check for that.
        /// </summary>
        public Inbox(string json)
        {

            if (json != null)
                Load(json);
        }

        /// <summary>
        /// The first item whose uid matches wins; an empty string is returned when none does.
        /// </summary>
        public string GetMessage(string uid)
        {
            foreach (InboxItem item in _data.list)
            {
                if (item.uid.CompareTo(uid) == 0)
                {
                    return item.message;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// A duplicate uid is rejected with an error log, leaving the list unchanged and the dirty
        /// flag untouched.
        /// </summary>
        public void AddItem(InboxItem item)
        {
            if (_data.list.Exists(x => x.uid == item.uid))
            {
                Debug.LogError("INBOX: Se ha intentado añadir un item al Inbox con un uid: " + item.uid + " que ya existia.");
                return;
            }
            _data.list.Add(item);
            _data.isDirty = true;
        }

        /// <summary>
        /// The inbox is marked dirty whether or not the item was actually in the list.
        /// </summary>
        public void RemoveItem(InboxItem item)
        {
            _data.list.Remove(item);
            _data.isDirty = true;
        }

        /// <summary>
        /// Only the first item with that uid is removed, and the inbox is marked dirty only when
        /// something was removed.
        /// </summary>
        public void RemoveItem(string uid)
        {
            for (int i = 0; i < _data.list.Count; i++)
            {
                if (_data.list[i].uid.CompareTo(uid) == 0)
                {
                    _data.list.RemoveAt(i);
                    _data.isDirty = true;
                    break;
                }
            }
        }

        public bool isDirty()
        {
            return _data.isDirty;
        }

        public void UpToDate()
        {
            _data.isDirty = false;
        }




        /// <summary>
        /// The previous data is discarded entirely; the method returns true on every path.
        /// </summary>
        public bool Load(string json)
        {
            _data = Util.JSON_Deserialize<Data>(json);

            int invCount = (_data.list == null) ? 0 : _data.list.Count;
            if (invCount > 0)
                Debug.Log("<b>Loaded Inbox</b>\nItems: " + invCount);

            return true;
        }

        public Data getData()
        {
            return _data;
        }



        public bool exist(string key, string sub)
        {
            if (_data == null)
                return false;

            if (_data.list == null)
                return false;

            foreach (InboxItem it in _data.list)
            {

                if (it.key == null)
                    continue;

                if (it.key.CompareTo(key) == 0 && it.sub.CompareTo(sub) == 0)
                    return true;
            }

            return false;
        }

        public bool existPack(string IAPPack)
        {
            if (_data == null)
                return false;

            if (_data.list == null)
                return false;

            foreach (InboxItem it in _data.list)
            {

                if (it.message == null)
                    continue;

                // Only items flagged as packs count, matched by their message holding the pack id.
                if (it.message.CompareTo(IAPPack) == 0 && it.pack == true)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// The badge shows whenever at least one item is present.
        /// </summary>
        public bool getBadgeStatus()
        {
            return (_data.list.Count > 0) ? true : false;
        }


        [Serializable]
        public class Data
        {
            public string creationTS;
            public bool isDirty;
            public List<InboxItem> list;


            public Data()
            {
                /* Unix Epoch time, also known as UNIX timestamp or POSIX time,
                 * is a system for describing a point in time.
                 * It is the number of millisecond that have elapsed since January 1, 1970 (midnight UTC/GMT), not counting leap seconds. */

                TimeSpan timeSpan = (System.DateTime.UtcNow - new System.DateTime(1970, 1, 1));
                // The timestamp is milliseconds since the Unix epoch, stored as a decimal string.
                creationTS = ((long)timeSpan.TotalMilliseconds).ToString();
                list = new List<InboxItem>();
                isDirty = false;
            }


        }
    }

    [Serializable]
    public class InboxItem : RewardItem
    {
        public string message;
        public Dictionary<string, string> customMsg;
        public bool chapterReward;
        public bool chapter3Stars;
        public bool pack;
        public bool gift;
        public int expireTS;

        public InboxItem(string _uid, string _key, string _sub, int _quantity, string message, Dictionary<string, string> customMsg, int expireTS) : base(_uid, _key, _sub, _quantity)
        {
            this.message = message;
            this.customMsg = customMsg;
            this.expireTS = expireTS;
        }
    }

}
