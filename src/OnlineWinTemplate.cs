using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Core;

public class OnlineWinTemplate : MonoBehaviour {
	#region members

    [Header("References")]
	public String onlinePlayerID;
    [Header("References")]
    public String Name;
    public Int32 Level = 0;
    public Int32 Score = 0;
    public Int32 GoldAdd;
	public Int32 ScoreAdd;
	public Int32 HonorAdd;
	public Int32 ClanAdd;
    public Image Icon;

    [Header("Texts")]
    public Text LevelText;
    public Text NameText;
    public Text ScoreText;
    public Text HonorText;
    public GameObject HonorFX;
    public AudioClip soundProgress;

    [Header("Gold Info (Gems si es modo NPC)")]
    public Image GoldIcon;
    public Text GoldText;
    public GameObject GoldFX;

    [Header("Puntos de Clan")]
    public GameObject ClanGO;
    public Image ClanIcon;
	public Text ClanText;
	public GameObject ClanFX;

    //Velocidad de 'contador'
    [Range(10, 500)]
    public Int32 counterSteps = 100;

    #endregion


    #region methods

	// Use this for initialization
	void Start () {
		//remove the id to allow SetupFromUserID
		onlinePlayerID = null;

        if (Icon == null || LevelText == null || NameText == null)
        {
            Debug.LogWarning("<b>OnlineWinTemplate</b>\nNo se ha establecido todas las referencias.");
        }
    }

    public void Setup(
		Color nameColor,
		Int32 _Level, string _Name,
		Int32 _CurrencyAdd, Int32 _ScoreAdd, Int32 _HonorAdd, Int32 _ClanAdd,
        String _onlinePlayerID)
    {
		// Stores the values that iCounter animates later. Nothing is shown until DoStart.
		this.onlinePlayerID = _onlinePlayerID;
        this.GoldAdd = _CurrencyAdd;
		this.ScoreAdd = _ScoreAdd;
		this.HonorAdd = _HonorAdd;
		this.ClanAdd = _ClanAdd;
        this.Level = _Level;
        this.Name = _Name;

		GradientText gt = NameText.GetComponent<GradientText>();
		gt.vertex2 = nameColor;

		//los puntos de clan
		if (ClanGO)
		{
			// The clan block is shown only for positive clan points.
			ClanGO.SetActive(ClanAdd > 0);
		}

		//puente para llamar a la cache de avatares
		App.getAvatarCache().QueryAvatarInfo(_onlinePlayerID);
    }


	public void DoStart()
	{
		//mostramos el elemento
		this.gameObject.SetActive(true);

		//aumentamos los valores y mostramos los recursos usados
		StartCoroutine(iCounter());        
    }

    /// <summary>
    /// Esto es un contador animado para visualizar en tiempo real al menos los valores unitarios de XP y ORO.
    /// </summary>
    IEnumerator iCounter()
    {
        Int32 Gold = 0;
		Int32 Score = 0;
		Int32 Honor = 0;
		Int32 ClanPoints = 0;

        //Texto que no varian en el tiempo
        LevelText.text = String.Format("{0} {1}", App.T("level"), Level);
        NameText.text = Name;       
        GoldText.text = "  " + Gold.ToString("N0", App.getCultureInfo());

		if (ScoreText)
		{
			ScoreText.text = "  " + Score.ToString();
		}

		if (HonorText)
		{
			HonorText.text = "  " + Honor.ToString();
		}

		if (ClanText && ClanAdd > 0)
		{
			ClanText.text = "  " + ClanPoints.ToString();
		}

		//ORO
		Int32 stepGold = GoldAdd / counterSteps;
        // Gold works like XP: 250 over 100 steps gives 2 per step plus 50 at the end. For negative
        // gains C# division truncates toward zero, so -250 gives -2 per step and -50 at the end.
        Int32 remainingGold = GoldAdd - (stepGold * counterSteps);

        // Delay antes del contador
        yield return new WaitForSeconds(0.5f);

        //Control del sonido que acompaña el contador
        float delaySound = 1;

        //mostramos los cartelitos 'de fondo'
        if (GoldFX && GoldAdd != 0) GoldFX.SetActive(true);
		if (HonorFX && HonorAdd != 0) HonorFX.SetActive(true);
		if (ClanFX && ClanAdd != 0) ClanFX.SetActive(true);

		//ponemos los colores de los textos de agregados
		Color32 positiveColor = new Color(0.03f, 1.0f, 0f); //verde
		Color32 negativeColor = new Color(1.0f, 0.21f, 0.21f); //rojo
		if (GoldText)
		{
			if (GoldAdd > 0) GoldText.color = positiveColor;
			if (GoldAdd < 0) GoldText.color = negativeColor;
		}
		if (ScoreText)
		{
			if (ScoreAdd > 0) ScoreText.color = positiveColor;
			if (ScoreAdd < 0) ScoreText.color = negativeColor;
		}
		if (HonorText)
		{
			if (HonorAdd > 0) HonorText.color = positiveColor;
			if (HonorAdd < 0) HonorText.color = negativeColor;
		}
		if (ClanText)
		{
			if (ClanAdd > 0) ClanText.color = positiveColor;
			if (ClanAdd < 0) ClanText.color = negativeColor;
		}

        // Gold animates first. Score, honor and clan points then follow one after another.
        for (Int32 i = 0; i <= counterSteps; i++)
        {
            //Sonido de 'cambio' evitando spamear
            delaySound += Time.deltaTime;
            if (delaySound > 0.1f)
            {
                App.PlaySound(soundProgress);
                delaySound = 0;
            }

            #region GOLD

            // Calcular el oro a incrementar
            if (i == counterSteps)
            {
                Gold += remainingGold;
            }
            else
            {
                Gold += stepGold;
            }          

            if (GoldText)
            {
                // A plus sign is added only above zero. Negative values already carry their minus.
                GoldText.text = Gold <= 0 ? "  " + Gold.ToString("N0", App.getCultureInfo()) : "  +" + Gold.ToString("N0", App.getCultureInfo());
            }
            #endregion


            yield return null;
        }

		#region SCORE

		// Score moves one unit per frame, so an addition of 500 takes 500 frames.
		for (Int32 i = 0; i < Math.Abs(ScoreAdd); i++)
		{
			//Sonido de 'cambio' evitando spamear
			delaySound += Time.deltaTime;
			if (delaySound > 0.1f)
			{
				App.PlaySound(soundProgress);
				delaySound = 0;
			}

			Score += ScoreAdd <= 0 ? -1 : 1;

			if (ScoreText)
			{
				// The format shows +n, -n or 0.
				ScoreText.text = "  " + Score.ToString("+#;-#;0");
			}

			yield return null;
		}
		#endregion

		#region HONOR
		for (Int32 i = 0; i < Math.Abs(HonorAdd); i++)
		{
			//Sonido de 'cambio' evitando spamear
			delaySound += Time.deltaTime;
			if (delaySound > 0.1f)
			{
				App.PlaySound(soundProgress);
				delaySound = 0;
			}

			Honor += HonorAdd <= 0 ? -1 : 1;

			if (HonorText)
			{
				HonorText.text = "  " + Honor.ToString("+#;-#;0");
			}

			yield return null;
		}
		#endregion


		#region CLAN
		// Clan points animate only when positive, matching the visibility set in Setup.
		if (ClanAdd > 0)
		{
			for (Int32 i = 0; i < Math.Abs(ClanAdd); i++)
			{
				//Sonido de 'cambio' evitando spamear
				delaySound += Time.deltaTime;
				if (delaySound > 0.1f)
				{
					App.PlaySound(soundProgress);
					delaySound = 0;
				}

				ClanPoints += ClanAdd <= 0 ? -1 : 1;

				if (ClanText)
				{
					ClanText.text = "  " + ClanPoints.ToString("+#;-#;0");
				}

				yield return null;
			}
		}
		#endregion


		yield break;
    }
    #endregion

}
