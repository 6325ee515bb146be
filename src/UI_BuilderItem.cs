/*
 * Builds and runs one generated widget for an event screen. Init parents and sizes it, and when an
 * event definition with a timeout is given, SetTimeOut starts a coroutine picked by widget type.
 * Those coroutines poll the save game and clock, rewrite the label, or hide the object once the
 * event has not started, has closed or has run out of time; hiding also stops them. SetText fills
 * in the player name, line breaks and store price. LoadImage sets the icon or a 3D hero showcase,
 * and OnClick dispatches the stored click list: entry 0 is the action, entry 1 its parameter.
 */
using UnityEngine;
using System.Collections;
using Core;
using System.Collections.Generic;
using System;
using UnityEngine.SceneManagement;


using Constants = Core.Constants;
using Core.Class;
using Core.Class.Heroes;

#pragma warning disable CS0414
#pragma warning disable 0414, 0109
public class UI_BuilderItem : MonoBehaviour
{
    //==============================================================
    // CONTROLS
    public UI_WidgetType type;
    public UnityEngine.UI.Text myText;
    public UnityEngine.UI.Image myDebug;

	//icon
	public UnityEngine.UI.Image myImage;

	//showcase
	public GameObject myViewRoot;
	public GameObject myShowCasePlane;

    public GameObject myListTemplate;

    //==============================================================
    // VARIABLES
    public List<string> click;
    /// <summary>
    /// One entry per progress slot, matched by index to the values from getProgressEvent in
    /// fillData.
    /// </summary>
    public List<EventItemProgress> myProgressItems;
    /// <summary>
    /// Target timestamp passed to SecondsTo by the timer coroutines; SetTimeOut stores it before it
    /// starts any of them.
    /// </summary>
    public long eventTimeOut;


    /// <summary>
    /// When null, Init stops after placement and starts no timer or progress logic.
    /// </summary>
    public EventList.Definition myEvent;
    /// <summary>
    /// Key used for every save-game and event query made by this widget.
    /// </summary>
    public string myEventName;

    //==============================================================
    // INITIALIZE
    public bool Init( UI_WidgetType _type, string _name, Transform parent, UI_Size size, string _eventName, EventList.Definition _eventDef )
    {
        this.type = _type;
        this.name = _name;
        this.myEvent = _eventDef;
        this.myEventName = _eventName;

        // Move to parent
        this.transform.SetParent(parent, false);

        // Width or height of zero or less falls back to 150 by 75. The defaults are written back
        // into the caller's UI_Size object. Y is negated, so size.y counts downward: size (10, 20,
        // 0, 0) gives localPosition (10, -20) and sizeDelta (150, 75).
        var rc = this.GetComponent<RectTransform>();
        if (rc != null && size != null)
        {
            if (size.w <= 0)
                size.w = 150;

            if (size.h <= 0)
                size.h = 75;

            rc.localPosition = new Vector2(size.x, -size.y);
            rc.sizeDelta = new Vector2(size.w, size.h);
        }

        // iPlace applies the same placement again. A coroutine runs up to its first yield inside
        // StartCoroutine, so this happens before Init continues.
        StartCoroutine(iPlace(rc, size));
        // Returns true for widgets without an event; with an event, the result comes from
        // SetTimeOut, or false when the event has no timeout.
        if (this.myEvent == null) 
            return true;

        // Fills the day slots once at creation; SetTimeOut later starts the refreshing loop.
        if (_type == UI_WidgetType.dayProgress)
        {
            fillData(App.T("day"));
        }
                               
		if (_type == UI_WidgetType.buttonLockedIAP)
        {
            StartCoroutine(iButtonLockedIAP());
        }

		long v_timeOut;
		if (myEvent.TryGetTimeOut(out v_timeOut))
        {
            return SetTimeOut(v_timeOut);
        }

        return false;
    }

    IEnumerator iPlace(RectTransform rt, UI_Size size)
    {
        if (rt != null && size != null)
        {
            if (size.w <= 0)
                size.w = 150;

            if (size.h <= 0)
                size.h = 75;

            rt.localPosition = new Vector2(size.x, -size.y);
            rt.sizeDelta = new Vector2(size.w, size.h);
        }
        yield break;
    }

    //==============================================================
    public bool SetTimeOut(long timeOut)
    {
        this.eventTimeOut = timeOut;

        try
        {
            // Coroutines cannot be started on an inactive object, so an inactive widget only
            // records the timeout and reports false.
            if (!isActiveAndEnabled) 
                return false;

			// Type holds one value, so at most one of these branches starts a coroutine; button
			// and buttonOffer share iButton. Any other type still returns true.
			if (type == UI_WidgetType.timeLabel)
            {
                StartCoroutine(iTimeLabel());
            }

            if (type == UI_WidgetType.labelClosed)
            {
                StartCoroutine(iLabelClosed());
            }

            if (type == UI_WidgetType.button)
            {
                StartCoroutine(iButton());
            }

            if (type == UI_WidgetType.buttonOffer)
            {
                StartCoroutine(iButton());
            }

            if (type == UI_WidgetType.dayProgress)
            {
                StartCoroutine(iDayProgress());
            }

            return true;
        }
        catch (Exception)
        {
            
        }

        return false;
    }

    //==============================================================
    IEnumerator iDayProgress()
    {
        // Refreshes every five real-time seconds, with the header in upper case. fillData may
        // deactivate the object, which ends this loop.
        while (true)
        {
            fillData(App.T("day").ToUpper());
            yield return new WaitForSecondsRealtime(5f);
        }
    }
    
	IEnumerator iButtonLockedIAP()
	{
		// The first check runs at once, so the text is set or the object hidden before the first
		// one-second wait.
		if (!UpdateTextButtonLockedIAP())
			yield break;
        

		while (true)
		{
		    
			if (!UpdateTextButtonLockedIAP())
				yield break;

			yield return new WaitForSeconds(1f);
		}
	}

	bool UpdateTextButtonLockedIAP()
	{
		TimeSpan myTimeSpan = new TimeSpan();
		// dif is the number of seconds from now to the stored timer; myTimeSpan gets the same span
		// split into parts.
		long nextOffer = App.getSaveGame().getTimer("nextResetPurchaseList15", false) ;
		long dif = App.getTime().SecondsTo(nextOffer, out myTimeSpan);

		// Once the timer has passed, the widget hides itself and returns false, which ends the
		// coroutine loop.
		if (dif < 0)
		{
			this.gameObject.SetActive(false);
			return false;
		}
        
		// D2 pads hours, minutes and seconds to two digits: a span of 1 day 2 h 3 min 4 s shows "1
		// D, 02 H, 03 M, 04 S" under the heading, with the rich-text size and colour tags around
		// it.
		myText.text = string.Format("{0}\n<color=white><size=24>{1}<size=18> D, </size>{2:D2}<size=18> H, </size>{3:D2}<size=18> M, {4:D2} S</size></size></color>", 
				App.T("iapWillBeAvailable"), myTimeSpan.Days, myTimeSpan.Hours, myTimeSpan.Minutes, myTimeSpan.Seconds);
		return true;
	}

    //==============================================================
    IEnumerator iTimeLabel()
    {       
        // A negative next open day is treated as a closed event, and the label is hidden.
        if (App.getSaveGame().getEventNextOpenDay(myEventName) < 0)
        {
            this.gameObject.SetActive(false);
            yield break;
        }

        // Show this if event started
        string dummyStr = null;
        // A positive value means the event has not started yet, so the countdown label stays
        // hidden until it does.
        long secondsToStart = App.getSaveGame().getEventLeftToStart(myEventName, ref dummyStr, true);
        if (secondsToStart > 0)
        {
            this.gameObject.SetActive(false);
            yield break;
        }


        while (true)
        {
            TimeSpan timeLeft;

			long dif = App.getTime().SecondsTo(eventTimeOut, out timeLeft);

            if (dif > 0)
            {
                string t;
                string s;

				// Under one day, the label shows hours, minutes and seconds under eventLastDay.
				// Otherwise it shows days, hours and minutes; the seconds argument is passed but
				// not used by that format. For 1 day 5 h 7 min, the label reads "1 D, 05 H, 07 M."
				if (timeLeft.Days < 1)
                {
                    t = "<size=24>{0}</size>\n{1:D2}<size=18> H, </size>{2:D2}<size=18> M,</size> {3:D2}<size=18> S.</size>";
                    s = string.Format(t, App.T("eventLastDay"), timeLeft.Hours, timeLeft.Minutes, timeLeft.Seconds);
                }
                else
                {
                    t = "{0}\n<size=24>{1}<size=18> D, </size>{2:D2}<size=18> H, </size>{3:D2}<size=18> M.</size></size>";
                    s = string.Format(t, App.T("eventTimeOut"), timeLeft.Days, timeLeft.Hours, timeLeft.Minutes, timeLeft.Seconds);
                }                
                myText.text = s;
            }
            else
            {
                // When the timeout is reached, the label hides itself, which also stops this
                // coroutine.
                this.gameObject.SetActive(false);
                yield break;
            }
            
            yield return new WaitForSecondsRealtime(1f);            
        }
    }


    //==============================================================
    IEnumerator iLabelClosed()
    {
        bool isWaitingStart = false;
        
        if (myViewRoot == null)
            yield break;
        
        // The view root starts hidden and is shown only when one of the messages below is set.
        myViewRoot.SetActive(false);
        
        // For a closed event: if the first close day is below 5 and more than one day (86400 s)
        // remains to the timeout, eventComeBack is shown; otherwise eventFinished is shown.
        if (App.getSaveGame().getEventNextOpenDay(myEventName) < 0)
        {
            int openDay = App.getSaveGame().getEventFirstCloseDay(myEventName);
            if (openDay < 5)
            {
                long dif = App.getTime().SecondsTo(eventTimeOut);
                SetText(dif > 86400 ? App.T("eventComeBack") : App.T("eventFinished"));
                myViewRoot.SetActive(true);
            }
            else
            {
                 SetText(App.T("eventFinished"));
                myViewRoot.SetActive(true);
            }
            this.gameObject.SetActive(true);
        }
        
        string difStr = "";
        while (true)
        {
            // Re-read every second; difStr is filled through ref with the remaining-time text used
            // in the waiting message.
            long secondsToStart = App.getSaveGame().getEventLeftToStart(myEventName, ref difStr, true);
            
            // Redraw the tab
            if (isWaitingStart && secondsToStart <= 0)
            {
                // Throw Event start
                EventCanvas ec = EventCanvas.FindEventCanvas();
                // After a wait ends, the current tab is reselected so the screen redraws for the
                // started event. The flag is not reset here, so this repeats on each pass while
                // the coroutine keeps running. Without a canvas, the coroutine stops.
                if (ec != null)
                {
                    ec.SelectTab(EventCanvas.tabSelectedID, true);
                }
                else
                {
                    yield break;
                }
            }
            
            // Wait to start?
            if (secondsToStart > 0)
            {
                isWaitingStart = true;
                
                // The {time} placeholder is appended to the text from App.T("timeToStartEvent"),
                // then replaced by difStr.
                string t = App.T("timeToStartEvent") + " {time}";
                t = t.Replace("{time}", difStr);
                
                SetText(t);
                myViewRoot.SetActive(true);
            }
            else if (App.getTime().SecondsTo(eventTimeOut) <= 0)
            {
                // Not started or time is out
                SetText(App.T("eventClosedTimeOut"));
                myViewRoot.SetActive(true);
            }
            
            yield return new WaitForSecondsRealtime(1f);  
        }
    }

    //==============================================================
    IEnumerator iButton()
    {
        string dummyStr = null;
        // The button is hidden before the event starts or after it has closed. In both cases the
        // coroutine ends without looping.
        long secondsToStart = App.getSaveGame().getEventLeftToStart(myEventName, ref dummyStr, true);
        if (secondsToStart > 0)
        {
            this.gameObject.SetActive(false);
            yield break;
        }

        if (App.getSaveGame().getEventNextOpenDay(myEventName) < 0)
        {
            this.gameObject.SetActive(false);
            yield break;
        }

        while (true)
        {
			long dif = App.getTime().SecondsTo(eventTimeOut);

            // Once the timeout passes, the button hides; deactivation also stops this coroutine.
            if (dif <= 0 )
            {
                this.gameObject.SetActive(false);
            }

            yield return new WaitForSecondsRealtime(1f);
        }
    }

    //==============================================================
    public bool isWaitingToStart()
    {
        string difStr = "";
        // Same start check as the timer coroutines; true only while a positive number of seconds
        // remains before the start.
        long secondsToStart = App.getSaveGame().getEventLeftToStart(myEventName, ref difStr, true);
        // Wait to start?
        if (secondsToStart > 0)
        {
            return true;
        }
        return false;
    }

    //==============================================================
    public bool SetText(UI_Text text)
    {
        // timeLabel and buttonLockedIAP widgets get their text from their own coroutines, so
        // outside text is ignored and reported as success.
        if (myText == null || type == UI_WidgetType.timeLabel || type == UI_WidgetType.buttonLockedIAP)
            return true;

        if (text == null)
            return true;

        string t = text != null ? text.getLanguage() : string.Empty;

		return SetText(t);
    }

	//==============================================================
	public bool SetText(string translatedText)
	{
		// Only timeLabel is skipped here, so a direct string call can still overwrite a
		// buttonLockedIAP label.
		if (myText == null || type == UI_WidgetType.timeLabel)
			return true;

        // PLAYER NAME
        string paramName = App.getNetworkManager() != null ? App.getNetworkManager().displayName : "DisplayName";
		// '#' marks line breaks. The third replace turns "<color=" followed by a broken '#' back
		// into a hex colour tag. With no network manager, "{name}#Go" becomes "DisplayName", a
		// line break, then "Go".
		string myT = translatedText.Replace("{name}", paramName).Replace("#","\n").Replace("<color=\n", "<color=#");
		
		//PROCESS TEMPLATE KEYS
		if (myT.Contains("{price}"))
		{
			// A {price} template needs a click list of at least two entries, whose entry at index
			// 1 is used as the store product id. Without it, or without a localized price, false
			// is returned and the label keeps its old text.
			if (click != null && click.Count >= 2)
		 	{
				IAP iap = App.getNetworkManager().getIAP();
				string id = click.TryGetValue(1);
				string priceValue = iap.GetLocalizedText(id);
				if(priceValue == null || priceValue == "")
				{
					return false;
				}
				
				myT = myT.Replace("{price}",priceValue);
			}
			else
			{
				return false;
			}
        }
        
        myText.text = myT; 
		return true;
	}
    
    //==============================================================
    public void LoadHero3D (Vector3 pPos, Vector3 pRotation, Vector3 pScale, Core.RewardItem heroReward)
    {
        StartCoroutine(iLoadHero3D(pPos, pRotation, pScale, heroReward));
    }

    //==============================================================
    public void LoadImage (string fileNoExt, UI_Size iconSize = null)
	{
		//Event showcase?
		if (type == UI_WidgetType.showcaseEvent)
		{
			// A showcase widget reads the argument as a hero key, not as an image path.
			StartCoroutine(iLoadShowCase(fileNoExt));
			return;
		}

		if (fileNoExt == null)
			return;
		
        if (myImage == null)
            return;
           
        // Set assets url, overiding the default url if needed
        fileNoExt = fileNoExt.Replace ("{assets}", Constants.ASSET_DOWNLOAD_PATH);
        
        // Both branches try VResources.Load<Sprite>; only paths not ending in ".rgbc" get the
        // VResources.LoadImage fallback when no sprite is found.
        if (fileNoExt.EndsWith (".rgbc")) {
			myImage.sprite = VResources.Load<Sprite>(fileNoExt);
        } else {
			myImage.sprite = VResources.Load<Sprite>(fileNoExt);
            if (myImage.sprite == null)
            {
                myImage.sprite = VResources.LoadImage(fileNoExt);
            }            
        }

        // The icon is resized only when a sprite was loaded. It uses the same 150 by 75 defaults
        // and downward y as the widget itself, and iPlaceIcon repeats that placement.
        if ( iconSize != null && myImage != null && myImage.sprite != null )
        {            
            var rc = myImage.GetComponent<RectTransform>();
            if (rc != null && iconSize != null)
            {
                if (iconSize.w <= 0)
                    iconSize.w = 150;

                if (iconSize.h <= 0)
                    iconSize.h = 75;

                rc.localPosition = new Vector2(iconSize.x, -iconSize.y);
                rc.sizeDelta = new Vector2(iconSize.w, iconSize.h);
                StartCoroutine(iPlaceIcon(iconSize, rc));
            }
        }
    }

    IEnumerator iPlaceIcon(UI_Size iconSize, RectTransform rt)
    {
        if (rt != null && iconSize != null)
        {
            if (iconSize.w <= 0)
                iconSize.w = 150;

            if (iconSize.h <= 0)
                iconSize.h = 75;

            rt.localPosition = new Vector2(iconSize.x, -iconSize.y);
            rt.sizeDelta = new Vector2(iconSize.w, iconSize.h);
        }
        yield break;
    }

    IEnumerator iLoadHero3D(Vector3 pPosition, Vector3 pRotation, Vector3 pScale, Core.RewardItem heroReward)
    {
        if (myShowCasePlane == null)
            yield break;

        HeroBasicInfo hb = new HeroBasicInfo(heroReward);
        HeroLoader hl = new HeroLoader(hb.key);
        // The hero key comes from the reward; an unknown key logs a warning and nothing is shown.
        var heroDef = App.getHeroList()[hb.key];
        if (heroDef == null)
        {
            Debug.LogWarning("INVALID HERO-3D: " + hb.key);
            yield break;
        }
        // A tier of zero is filled in from the hero definition.
        if (hb.tier == 0) hb.tier = heroDef.tier;
        // Waits for the loader to finish before checking loadedAsset.
        yield return StartCoroutine(HeroLoader.iLoadHero(hl, false));

        if (hl.loadedAsset)
        {
            GameObject go = Instantiate<GameObject>(hl.loadedAsset);
            ActorScript actorS = go.GetComponentInChildren<ActorScript>();

            if (actorS != null)
            {
                actorS.ApplySustanceGFX(hb.key, hb.evolve);
            }
            // LOAD HERO
            if (!string.IsNullOrEmpty(hl.heroKey))
            {
                // The showcase copy has physics turned off, its particle systems deactivated and
                // its trails disabled, so only the animated model shows.
                actorS.SetRendererLayer(12);
                actorS.DefaultTintColor = Color.white;
                actorS.PlayAnimationSafe("SpawnMenu");

                Rigidbody rb = actorS.GetComponent<Rigidbody>();
                if (rb)
                {
                    rb.isKinematic = true;
                }
                actorS.ShowTrails(0);

                ParticleSystem[] particleSystems = actorS.GetComponentsInChildren<ParticleSystem>();
                if (particleSystems != null)
                {
                    foreach (var ps in particleSystems)
                    {
                        ps.gameObject.SetActive(false);
                    }
                }
                TrailRenderer[] trails = actorS.GetComponentsInChildren<TrailRenderer>();
                if (trails != null)
                {
                    foreach (var trail in trails)
                    {
                        trail.enabled = false;
                    }
                }
                // Local values are set before SetParent with worldPositionStays false, so they
                // stay as given relative to the showcase plane.
                go.transform.localScale = pScale;
                go.transform.localPosition = pPosition;
                go.transform.localRotation = Quaternion.Euler(pRotation);
                go.transform.SetParent(myShowCasePlane.transform, false);
            }
        }
    }

    //==============================================================
    IEnumerator iLoadShowCase(string key)
    {
        int evolved = 0;

        if (myShowCasePlane == null)
            yield break;

        if (string.IsNullOrEmpty(key))
            yield break;

        
        
        // Extract evolved
        if (key.StartsWith("e_"))
        {
            // An "e_" prefix marks the evolved form: "e_abc" loads "abc" with evolved set to 1.
            evolved = 1;
            key = key.Substring(2);
        }

        if (isWaitingToStart())
        {
            // Before the event starts, a placeholder prefab is placed at a fixed spot instead of
            // the hero.
            GameObject newIcon = Instantiate(Resources.Load("UI/Unknown/UnknownPrefab")) as GameObject;
            Vector3 pos = new Vector3(4.5f, 4f, 3.7f);
            newIcon.transform.localPosition = pos;
            newIcon.transform.SetParent(myShowCasePlane.transform, false);
            yield break;
        }


        HeroLoader hl = new HeroLoader(key);
        yield return StartCoroutine(HeroLoader.iLoadHero(hl, false));


        if (hl.loadedAsset)
        {
            GameObject go = Instantiate<GameObject>(hl.loadedAsset);
            ActorScript actorS = go.GetComponentInChildren<ActorScript>();

			if (actorS != null)
            {
                actorS.ApplySustanceGFX(key, evolved);
            }

            // Manual adjust
            float scale = 0.7f;
            // Transform.Rotate applies this turn on top of the prefab's own rotation. Keys
            // starting with "valkiria" also get a tilt around z.
            Vector3 rot = new Vector3(0f, 200f, 0f); // 0,200,0
            Vector3 pos = new Vector3(4.6f, 1f,3.7f);
            
            // LOAD HERO
            if (hl.heroKey != null)
            {
                if (hl.heroKey.StartsWith("valkiria") == true)
                {
                    rot.z = -8.64f;
                }

                actorS.SetRendererLayer(12);
                actorS.DefaultTintColor = Color.white;
                actorS.PlayAnimationSafe("SpawnMenu");
                actorS.ShowTrails(0);

                ParticleSystem[] particleSystems = actorS.GetComponentsInChildren<ParticleSystem>();
                if (particleSystems != null)
                {
                    foreach (var ps in particleSystems)
                    {
                        ps.gameObject.SetActive(false);
                    }
                }
                TrailRenderer[] trails = actorS.GetComponentsInChildren<TrailRenderer>();
                if (trails != null)
                {
                    foreach (var trail in trails)
                    {
                        trail.enabled = false;
                    }
                }
            }

            Rigidbody rb = actorS.GetComponent<Rigidbody>();
            if (rb)
            {
                rb.isKinematic = true;
            }

            // Fixed scale, rotation and position are set before parenting with worldPositionStays
            // false, so they apply relative to the showcase plane.
            go.transform.localScale = new Vector3(scale, scale, scale);
            go.transform.Rotate(rot);
            go.transform.localPosition = pos;
            go.transform.SetParent(myShowCasePlane.transform, false);

        }
        else
        {
            Debug.LogWarning("CAN'T LOAD EVENT SHOWCASE:" + hl.heroKey);
        }       

        yield break;
    }
	
	//==============================================================
	// DEBUG MODE
	public void SetDebugMode(bool debug)
	{
		if (myDebug == null )
			return;
		
		myDebug.gameObject.SetActive(debug);
	}

	//==============================================================
	// SET ALIGMENT
	internal void SetAlign(string sAnchor)
	{
		if (myText != null && sAnchor != null && sAnchor != "")
		{
			try
			{
				// Enum.Parse is case-sensitive here, e.g. "MiddleCenter". An unknown name throws,
				// which is caught, and the alignment stays unchanged.
				TextAnchor ta = (TextAnchor) Enum.Parse(typeof(TextAnchor), sAnchor);
				myText.alignment = ta;
			}
			catch (Exception)
			{				
			}
		}
	}

	//==============================================================
	// SET CLICK EVENT
	public void SetClick(List<string> _click)
	{
		// Stored as given; OnClick reads entry 0 as the action and entry 1 as its parameter, and
		// SetText reads entry 1 for {price}.
		this.click = _click;
	}
    
	//==============================================================
	// ON CLICK
	public void OnClick()
	{
        int nLevel = App.getSaveGame().getPlayerLevel();
        // Widgets whose event needs a higher player level only show the notReadyYet panel and do
        // nothing else.
        if (myEvent != null && myEvent.requireLevel > nLevel)
        {
            App.ShowModalPanel(App.T("events"), string.Format(App.T("notReadyYet")), Core.ModalPanelManager.Avatar.COLONEL, string.Empty);
            return;
        }

        string go = click.TryGetValue(0);
		string pt = click.TryGetValue(1);
        
        if (go == null)
			return ;
        
		// Actions or parameters not listed below are ignored.
		switch(go)
        {
			case "loadScene":
				if (pt != null)
				{
					if (pt == "history_0_1" )
					{
						SceneManager.LoadScene ("StartScreen");
					} 
					else if (pt == "artefacts" )
					{
						App.getNetworkManager().LoadSceneAsync("artefacts", false, 0f);
					} 
                    else if (pt == "cosmus" )
                    {
                        MapManager.OpenMission("cosmus-2");
                    }
				}
				break;

			case "arena":
				if (pt != null)
                {
					if (pt == "duels" )
					{
                        List<string> forward = new List<string> { "fromMenu", "npcs" };
                        ArenaManager.Open(forward);
					} 
				}
				break;

			case "minimap":
				//Only event mission type can use this function
				if (myEvent.type != EventList.EventClass.minimap)
				{
					Debug.Log("UI Builder Error!\nInvalid action 'minimap' for event type:" + myEvent.type.ToString());
					break;
				}
				//Open last event minimap
				int missionIdx = App.getSaveGame().getEventNextOpenDay(myEventName);

				if (missionIdx < 0)
				{
					App.ShowModalPanel(App.T("event"), App.T("eventClosedOrCompleted"), App.T("ok"), Core.ModalPanelManager.Avatar.COLONEL, string.Empty);
					break;
				}
				// The mission id joins the event name and the open day: event "x" with day index 3
				// opens "event-x-3".
				MapManager.OpenMission("event-" + myEventName + "-" + missionIdx);
				break;

			case "buyPack":
			
				IAP iap = App.getNetworkManager().getIAP();
				if (iap == null)
					return;
				
				// The parameter is used as the store product id; with no IAP object, nothing
				// happens.
				iap.DoBuyConsumableAsync(pt);
				break;
        }       
	}

	public void fillData(string header)
	{

		// A missing progress list or missing item list hides the whole widget.
		List<int> progress = App.getSaveGame().getProgressEvent(myEventName);

		if (progress == null || myProgressItems == null)
		{
			gameObject.SetActive(false);
			return;
		}

		//if is ended or not started
		bool isEnded = false;
		// The event counts as ended if the save game reports no next open day or the event list
		// reports no time left.
		if (App.getSaveGame().getEventNextOpenDay(myEventName) < 0)
		{
			isEnded = true;
		}
		if (App.getEvents().TimeLeft(myEventName) <= 0L)
		{
			isEnded = true;
		}
		bool isWaitingStart = isWaitingToStart();

		//render buttons
		for (int i = 0; myProgressItems.Count > i; i++)
		{
			var p = myProgressItems[i];

			// Each slot gets the header and its 1-based index, so the third slot reads header
			// followed by 3.
			p.myText.text = string.Format("{0} {1}", header, (i + 1));

			// Slots beyond the progress list keep their current state objects unchanged.
			if (progress.Count > i)
			{
				int value = progress[i];

				p.locked.SetActive(false);
				p.active.SetActive(false);
				p.done.SetActive(false);
				// While the event waits to start, every slot is drawn locked, whatever was saved.
				if (isWaitingStart)
				{
					value = 0;
				}

				// 0 shows locked, 1 shows active (or locked once the event has ended), and 2 shows
				// done; any other value leaves all three hidden.
				switch (value)
				{
					case 0:
						p.locked.SetActive(true);
						break;

					case 1:
						if (!isEnded)
						{
							p.active.SetActive(true);
						}
						else
						{
							p.locked.SetActive(true);
						}
						break;

					case 2:
						p.done.SetActive(true);
						break;

					default:
						break;
				}
			}
		}
	}
}
#pragma warning restore 0414
#pragma warning restore 0109
