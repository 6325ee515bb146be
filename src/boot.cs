/*
 * Runs the first scene of the Android build: it checks that packed resources can be loaded, asks
 * for storage permission, downloads the Google Play expansion (OBB) file when it is missing, and
 * then loads StartScreen. Dialog text comes from a built-in table filled in Start rather than from
 * loaded resources. The iBoot coroutine, started by name so it can be stopped and restarted, walks
 * these steps and stops at a dialog whenever the player must act. queryForPermissions then acts on
 * the stored DialogAction and usually resumes iBoot.
 */
using GameSparks.Core;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;


/// <summary>
/// Groups the single boot dialog's widgets; dialogAction records what its button should do, and
/// queryForPermissions reads it.
/// </summary>
[System.Serializable]
public class bootPanel
{
    public GameObject dialog;
    public Text dialogBody;
    public Text dialogButtonText;
    public DialogAction dialogAction;
}


public class boot : MonoBehaviour
{

    private const string STORAGE_PERMISSION = "android.permission.WRITE_EXTERNAL_STORAGE";

    public bootPanel myPanel;

    /// <summary>
    /// Cleared once the player chooses to continue without Wi-Fi, so the next pass downloads
    /// without asking.
    /// </summary>
    private bool m_showWIFIquestion = true;
    /// <summary>
    /// Set when a permission request is denied; the next pass then offers the help dialog instead
    /// of asking again.
    /// </summary>
    private bool m_isPermissionDenied;

    private IGooglePlayObbDownloader m_obbDownloader;

    Dictionary<string, string> language;

    void Start()
    {
        // There are corrupt version which are 1600x or higher.
        if(Screen.width >= 1600)
        {
            // For example, 1920 by 1080 becomes 1344 by 756, rounded up.
            float scale = 0.7f;
            Screen.SetResolution(Mathf.CeilToInt(Screen.width * scale), Mathf.CeilToInt(Screen.height * scale), true);
        }

        m_showWIFIquestion = true;

        // Keys are a message name followed by a two-letter language suffix, as read by getKey.
        language = new Dictionary<string, string>();

        language["permissionES"] = "Team Z necesita acceder al sistema de archivos para poder funcionar correctamente.";
        language["permissionEN"] = "Team Z needs access to the file system to run properly.";
        language["permissionDE"] = "Team Z benötigt zugriff auf das dateisystem, um ordnungsgemäβ zu funktionieren.";
        language["permissionFR"] = "Team Z doit avoir accès au système de fichiers pour fonctionner correctement.";
        language["permissionIT"] = "Team Z deve poter accedere al file system per funzionare correttamente.";
        language["permissionPT"] = "Team Z precisa de acesso ao sistema de arquivos para rodar corretamente.";

        language["wifiES"] = "Necesitamos descargar bastante contenido para nuestras aventuras y no estás conectado al WIFI.\n¿Quieres continuar?";
        language["wifiEN"] = "We need to download a bunch of content for our adventures and you are not connected to WI-FI.\nContinue?";
        language["wifiDE"] = "Wir brauchen ziemlich Inhalt herunterladen für unsere Abenteuer und du bist nicht verbunt zu Wifi.\nWillst du folgen?";
        language["wifiFR"] = "Nous devons décharger beaucoup contenu pour nos aventures mais tu n'est pas connecté à WIFI.\nEst - ce que tu veux continuer?";
        language["wifiIT"] = "E' necessario scaricare abbastanza contenuti per la nostra avventura e non sei connesso al WIFI.\nVuoi continuare?";
        language["wifiPT"] = "A gente precisa baixar bastante conteúdo para nossas aventuras e você não está conectado ao WIFI.\nDeseja continuar?";

        language["corruptEN"] = "<color=#ffaaaa>Corrupt data found!</color>\nPlease, uninstall and reinstall again the game from GooglePlay via WiFi.";

        language["helpES"] = "Ayuda";
        language["helpEN"] = "Help";
        language["helpDE"] = "Hilfe";
        language["helpFR"] = "Aide";
        language["helpIT"] = "Aiuto";
        language["helpPT"] = "Ajuda";

        language["continueES"] = "Continuar";
        language["continueEN"] = "Continue";
        language["continueDE"] = "Fortsetzen";
        language["continueFR"] = "Continuer";
        language["continueIT"] = "Continua";
        language["continuePT"] = "Continuar";

        StartCoroutine("iBoot");    
    }

    public string getKey(string key)
    {
        // Lookup order is the key plus the device language suffix, then the key plus EN, then the
        // key itself. On a German device "corrupt" falls back to "corruptEN", and "OK" matches
        // nothing and is shown as is; unlisted languages use EN.
        string tag = "EN";
        SystemLanguage sysLang = Application.systemLanguage;

        switch (Application.systemLanguage)
        {
            case SystemLanguage.German:
                tag = "DE";
                break;
            case SystemLanguage.French:
                tag = "FR";
                break;
            case SystemLanguage.Spanish:
                tag = "ES";
                break;      
            case SystemLanguage.English:
                tag = "EN";
                break;
            case SystemLanguage.Italian:
                tag = "IT";
                break;
            case SystemLanguage.Portuguese:
                tag = "PT";
                break;
            default:
                tag = "EN";
                break;
        }

        string returnVal;
        if(language.TryGetValue(key + tag, out returnVal)){
            return returnVal;
        }
        if(language.TryGetValue(key + "EN", out returnVal)){
            return returnVal;
        }
        return key;
    }

    public void OpenDialog(DialogAction action, string body, string buttonText)
    {
        // The action is stored before the dialog opens, so the button handler knows which step it
        // answers.
        myPanel.dialogAction = action;
        myPanel.dialogBody.text = getKey(body);
        myPanel.dialogButtonText.text = getKey(buttonText);
        myPanel.dialog.SetActive(true);
    }


    private IEnumerator iBoot()
    {
        yield return null;
        yield return null;
        yield return null;

        // If the downloader cannot be created, it stays null, and the download step later shows
        // the dialog as it stands.
        try {
            m_obbDownloader = GooglePlayObbDownloadManager.GetGooglePlayObbDownloader();
            m_obbDownloader.PublicKey = "YOUR_GOOGLE_PLAY_LICENSE_PUBLIC_KEY";
        } catch (Exception) {
            Debug.LogWarning("Unable to Init Downloader");
        }

        // Readable resources mean nothing is missing, so the permission and download steps are
        // skipped.
        if (canRead())
        {
            gotoStartScreen();
            yield break;
        }

        bool HasStoragePermission = CheckPermissions(STORAGE_PERMISSION);

        // Without storage permission, the pass stops at a dialog: help after a denial, otherwise a
        // request prompt.
        if(!HasStoragePermission){
            
            if(m_isPermissionDenied){
                this.OpenDialog(DialogAction.HELP, "permission", "help");
            }else{
                this.OpenDialog(DialogAction.PERMISSION, "permission", "continue");
            }
            yield break;
        }

        if (canRead())
        {
            gotoStartScreen();
            yield break;
        }

        if(m_obbDownloader == null)
        {
            
            Debug.LogWarning("Not found Downloader!");
            myPanel.dialog.SetActive(true);
            yield break;
        }

        string expPath = m_obbDownloader.GetExpansionFilePath();

        // A null expansion path is treated as corrupt data, and that dialog's action quits the
        // app.
        if (expPath == null)
        {
            this.OpenDialog(DialogAction.EXIT, "corrupt", "OK");
            yield break;
        }

        string mainPath = m_obbDownloader.GetMainOBBPath();

        if (mainPath == null)
        {

            if(m_showWIFIquestion){
                bool hasWIFI = false;
                // Only a local-area connection counts as Wi-Fi; any other reachability, including
                // mobile data, brings up the question.
                if(Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork){
                    hasWIFI = true;
                }

                if(hasWIFI == false){
                    this.OpenDialog(DialogAction.WIFI, "wifi", "continue");
                    yield break;
                }
            }

            Debug.Log("Start Downloading Obb...\nExpPath:" + expPath);
            m_obbDownloader.FetchOBB();

        }
        else
        {
            // The main file is present yet resources cannot be read, so the data is treated as corrupt.
            this.OpenDialog(DialogAction.EXIT, "corrupt", "OK");
            yield break;
        }

        // Polls every half second until the main OBB path appears, then restarts the boot pass to
        // check resources again.
        while (true)
        {
            yield return new WaitForSeconds(0.5f);

            mainPath = m_obbDownloader.GetMainOBBPath();

            if (mainPath != null)
            {
                this.OnDownloadReady(true, "Downloaded OBB at:" + mainPath + ".");
                yield break;
            }
        }
    }

    public void gotoStartScreen()
    {
        SceneManager.LoadScene("StartScreen");
    }

    public bool OnDownloadReady(bool status, string tag)
    {
        Debug.Log(string.Format("OnDownloadOBB -> {0}:{1}", status, tag));

        // Stopping by name also ends the pass that called this, so only the new pass keeps
        // running.
        StopCoroutine("iBoot");
        StartCoroutine("iBoot");      

        return true;
    }

    
    public void queryForPermissions(){
        // PERMISSION requests access when it is missing, or reports it granted at once.
        if(myPanel.dialogAction == DialogAction.PERMISSION){
            if(!CheckPermissions(STORAGE_PERMISSION)){
                OnGrantButtonPress(STORAGE_PERMISSION);
            }else{
                OnPermission(STORAGE_PERMISSION, true);
            }
            return;
        }
        if(myPanel.dialogAction == DialogAction.HELP){

            // Clearing the denial makes the next pass ask again rather than show help; the help
            // page is opened and the request dialog is shown in its place.
            m_isPermissionDenied = false;

            string url = "http://support.example/showthread.php?tid=12";
            Application.OpenURL(url);
            OpenDialog(DialogAction.PERMISSION, "permission", "continue"); 
            return;
        }
        if(myPanel.dialogAction == DialogAction.WIFI){
            // WIFI suppresses the question and restarts the pass so the download begins.
            m_showWIFIquestion = false;
            StopCoroutine("iBoot");
            StartCoroutine("iBoot");      
            return; 
        }
        if(myPanel.dialogAction == DialogAction.EXIT){
            Application.Quit();
            return;
        }
    }

    /**
     *  There is no way to tell for sure Unity File expansion.
     */
    public bool canRead()
    {


        try
        {
            // Loading a known sprite is the probe: a result means packed resources are reachable,
            // while null or an exception counts as unreadable.
            Sprite splash = Resources.Load<Sprite>("loadLogo");

            if (splash != null)
            {
                return true;
            }
        }
        catch (Exception)
        {
            return false;
        }

        return false;
    }

    public bool CheckPermissions(string permission)
    {
        // Platforms other than Android always report the permission as granted, so the permission
        // dialog appears only on Android.
        if(Application.platform != RuntimePlatform.Android){
            return true;
        }

        return AndroidPermissionsManager.IsPermissionGranted(permission);
    }

    //Called when the permission request completes. A denial is remembered
    //so that the help dialog is offered on the next boot pass.
    private void OnPermission(string permission, bool status)
    {
        Debug.Log("PERMISSION STATUS: \n\nPermission:\n" + permission + "\n\nStatus:\n" + status + "");
        if(!status){
            m_isPermissionDenied = true;
        }
        // Restarts the boot pass in either case to act on the new state.
        StartCoroutine("iBoot"); 
    }


    //Requests the permission given in << permission >> and reports the result to OnPermission.
    public void OnGrantButtonPress(string permission)
    {
        // Both callbacks report the requested permission string, not the one the callback
        // receives.
        AndroidPermissionsManager.RequestPermission(new []{permission}, new AndroidPermissionCallback(
            (grantedPermission) => OnPermission(permission, true), 
            (deniedPermission) => OnPermission(permission, false)));
    }
}
