/*
 * A serializable widget description: its type, colour, file, size, localized texts, alignment,
 * click strings, rewards, icon size and float xform list.
 */
using UnityEngine;
using System.Collections.Generic;
using Core;

[System.Serializable]
public class UI_Widget {
	public	string		name;
	public	UI_WidgetType	type;
	public	Color32		color;
	public	string		file;
	public	UI_Size	size;		
	public UI_Text		text;
	public	UI_Text		textRequire;
    public UI_Text		textBeforeStart;
	public	string	align;
	public	List<string> click;
	public List<RewardItem> rewards;
	public UI_Size iconSize;
    public List<float> xform;
}
