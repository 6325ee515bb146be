using System;
using System.Collections.Generic;
using Core;

/// <summary>
/// The dialogue shown before (start) and after (end) a level, by level key, as the server sends
/// it (story.pak). There is no bundled default.
/// </summary>
public class StoryConfig
{
    [Serializable]
    public class StoryStep
    {
        public string p;                        // "left" or "right"
        public string img;
        public Dictionary<string, string> txt;  // text by language code
    }

    [Serializable]
    public class Story
    {
        public List<StoryStep> start;
        public List<StoryStep> end;
    }

    private Dictionary<string, Story> _data;
    public string md5;

    public StoryConfig()
    {
        this.md5 = "0";
    }

    public bool Load(string json, string _md5)
    {
        try
        {
            _data = Util.JSON_Deserialize<Dictionary<string, Story>>(json);
            md5 = Util.CalculateHASH(_md5, json);
            return true;
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogWarning("<b><color=red>Corrupted File: Story</color></b>\n" + e.ToString());
            return false;
        }
    }

    /// <summary>
    /// The steps of a level's opening (start) or closing dialogue, or null when it has none.
    /// </summary>
    public List<StoryStep> getStorySteps(string levelKey, bool start)
    {
        Story story;
        if (_data == null || levelKey == null || !_data.TryGetValue(levelKey, out story) || story == null)
        {
            return null;
        }
        List<StoryStep> steps = start ? story.start : story.end;
        if (steps == null || steps.Count == 0)
        {
            return null;
        }
        return steps;
    }

    public bool hasStory(string levelKey, bool start)
    {
        return getStorySteps(levelKey, start) != null;
    }
}
