/*
 * Shows a centred status label while it makes sure the game's expansion content is present, then
 * loads the game scene. OnGUI drives the flow on every GUI pass: on Android it calls
 * DownloadGoogle, which loads the game directly, reads the OBB through a coroutine, or asks
 * GooglePlayDownloader to fetch it; elsewhere it loads the game once. A second path through the
 * PlayPhone.Expansions callbacks compares local and server versions, downloads an expansion,
 * unzips it with a Version.txt marker and starts an Android activity. bStartedDownload keeps each
 * start from repeating, and printData carries the text OnGUI draws.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Ionic.Zip;
using System.IO;
using System.Linq;

public class DownloadObb : MonoBehaviour {

  /*----------------------------------------------------------------------------
    MEMBER VARS
    ----------------------------------------------------------------------------*/
  //Each OBB released per app can have a maximum of 2GB (Main + Patch)
  private const string expansionType = "com.melravia.elbetia.manager";
  private const string expansionName = "main.1.com.melravia.elbetia.manager.obb";

  private int filesToDownload = 0;


  /*----------------------------------------------------------------------------
    SERIALIZED
    ----------------------------------------------------------------------------*/
  public bool useSynchronousLoading = false;


  /*----------------------------------------------------------------------------
    NON SERIALIZED MEMBER VARS
    ----------------------------------------------------------------------------*/
  private bool usingSynchronousLoading = false;
  private AsyncOperation loadOperation = null;
  private bool startedGameLoad = false;
  private bool bStartedDownload = false;
  /// <summary>
  /// Stays -1 until the first progress callback, which fills in the full download size.
  /// </summary>
  private long totalSize = -1;
  /// <summary>
  /// DownloadGoogle runs on every GUI pass, so this flag limits FetchOBB to a single call.
  /// </summary>
  private bool bFirstTry = true;
  private string gameScene = "GameScene";
  /// <summary>
  /// Callbacks overwrite this to report progress or errors, and OnGUI draws whatever it holds.
  /// </summary>
  private string printData = "Checking data...";

  private static bool hasDoneFirstLoad = false;
  private void OnGUI()
  {
    // OnGUI can run several times per frame, so everything below repeats until flags such as
    // bStartedDownload stop it; the label itself disappears once the game load starts.
    if (!startedGameLoad) {
      GUIStyle style = GUI.skin.GetStyle ("Label");
      style.alignment = TextAnchor.UpperCenter;
      style.fontSize = (int)(Screen.height * 0.05f);

      GUI.Label(new Rect(0, 0, Screen.width, Screen.height),printData, style);
    }

      bool bPlayPhone = false;
      if (GooglePlayDownloader.RunningOnAndroid () && !bPlayPhone) {
        DownloadGoogle ();


      } else {
        // Without the flag, LoadMainGame would start a new scene load on every GUI pass.
        if (!bStartedDownload) {
          bStartedDownload = true;
          LoadMainGame ();
        }
      }
  }


  private void DownloadPlayphone() {
    if (!bStartedDownload) {
      bStartedDownload = true;
      Debug.Log ("Initalising playphone!");
      //Initialise playphone
      PlayPhone.Plugin.OnInit += getServerExpansions;
      PlayPhone.Plugin.Init ();
    }
  }

  private void Error(string message) {
    DebugOut.Log (message);
    printData = message;
  }

  private void getServerExpansions() {
    //Detach this listner
    PlayPhone.Plugin.OnInit -= getServerExpansions;

    DebugOut.Log ("Initlaised, getting expansions");
    //Register for callbacks from the playphone expansions stuff
    PlayPhone.Expansions.OnServerExpansions += GotExpansions;
    // Server errors go through Error, so their message is shown on screen.
    PlayPhone.Expansions.OnServerExpansionsError += Error;


    //Request down expansions
    PlayPhone.Expansions.GetServerExpansions (expansionType, false);
  }

  private void GotExpansions(PlayPhone.Expansion[] serverExpansions) {
    Debug.Log ("Got expansions, have " + serverExpansions.Length + " to download");

    PlayPhone.Expansion[] localExpansions = PlayPhone.Expansions.GetLocalExpansions (expansionType, false);

    if (localExpansions.Length > 0) {
      Debug.Log ("Has local expansions");
      // Only the first expansion of each list is compared; equal versions mean nothing has to be
      // downloaded.
      if (localExpansions [0].Version == serverExpansions [0].Version) {

        // Content already unpacked at this version loads at once; otherwise the local copy is
        // unpacked, whatever IsDownloaded reports.
        if (HasUnzippedExpansion (localExpansions [0])) {
          LoadMainGame ();
        } else if (localExpansions [0].IsDownloaded) {
          UnzipExpansions ();
        } else {
          UnzipExpansions ();
        }	
      } else {//we need to update
        DownloadExpansion (serverExpansions [0]);
      }
    } else {
      Debug.Log ("Has no local expansions");
      if (HasUnzippedExpansion (serverExpansions [0])) {
        LoadMainGame ();
      } else {
        DownloadExpansion (serverExpansions [0]);
      }
    }
  }

  private void DownloadExpansion(PlayPhone.Expansion e) {
    //Register for feedback of the download
    e.OnProgress += OnExpansionDownloadProgress;
    e.OnDownloaded += PlayphoneExpansionDownloaded;
    PlayPhone.Expansions.OnExpansionError += Error;

    e.Download ();
  }

  private void OnExpansionDownloadProgress(long downloaded, long left) {
    //Figure out the total amount to download
    if (totalSize == -1) {
      // For example, a first callback with 10 downloaded and 90 left gives totalSize 100.
      totalSize = left + downloaded;
    }

    // The percentage comes from the current pair, not totalSize: 25 downloaded and 75 left shows
    // 25%.
    printData = "Downloading game content: " + (int)((float)downloaded/(float)(downloaded+left) *100) +"%"; 
  }

  private void PlayphoneExpansionDownloaded(bool success) {
    if (success) {
      UnzipExpansions ();
    } else {
      printData = "Error downloading files, please restart app";
    }
  }



  /// <summary>
  /// Returns true only when the first line of Version.txt parses to e.Version and the main .obb
  /// file exists; text that fails to parse gives 0.
  /// </summary>
  private bool HasUnzippedExpansion(PlayPhone.Expansion e) {
    string expPath = GooglePlayDownloader.GetExpansionFilePath ();
    string path = expPath + "/" + expansionName;

    if (File.Exists (expPath + "/Version.txt")) {
      StreamReader verReader = new StreamReader (expPath + "/Version.txt");
      string vers = verReader.ReadLine ();

      int verInt;
      int.TryParse (vers, out verInt);

      if (verInt == e.Version) {
        //the version is good, so make sure the files exists
        return File.Exists (path);
      }
    }
    return false;
  }

  private IEnumerator AsyncUnzipExpansion(string filePath, string expansionPath
    , PlayPhone.Expansion e) {

    // Waiting lets a frame draw the current printData before the extraction below, which blocks
    // the main thread.
    yield return new WaitForSeconds (0.1f);

    // Removes the whole expansion folder recursively, including any older Version.txt and .obb, so
    // no stale files remain.
    if (Directory.Exists (filePath)) {
      Directory.Delete (filePath, true);
    }

    Directory.CreateDirectory (filePath);

    // The archive is read from the shared folder under the expansion's Id and extracted into
    // filePath.
    using(ZipFile z = ZipFile.Read("/sdcard/PSGNShared/" + e.Id +".zip")) {
      z.ExtractAll(filePath);
      z.Dispose();
    }

    // Version.txt is written only after extraction, so HasUnzippedExpansion cannot pass for a
    // half-extracted folder.
    using(StreamWriter versionWriter = new StreamWriter(filePath+"/Version.txt",false)) {
      versionWriter.WriteLine(e.Version);
      versionWriter.Close();
    }




    printData = "Launching...";
    yield return new WaitForSeconds (0.1f);

    // Hands control to another Android activity through its static startActivity, passing Unity's
    // current activity.
    using(AndroidJavaClass unity_player = new AndroidJavaClass ("com.unity3d.player.UnityPlayer")) {
      AndroidJavaObject current_activity = unity_player.GetStatic<AndroidJavaObject>("currentActivity");

      AndroidJavaClass dummyActivicy 
      = new AndroidJavaClass("com.melravia.dummy.MainActivity");

      dummyActivicy.CallStatic("startActivity", new object[]{current_activity});

      // A pending Java exception is logged and cleared here so it does not affect later JNI calls.
      if (AndroidJNI.ExceptionOccurred() != System.IntPtr.Zero) {
        Debug.LogError("Exception occurred while attempting to start DummyActivity");
        AndroidJNI.ExceptionDescribe();
        AndroidJNI.ExceptionClear();
      }

    }
  }

  private void OnApplicationPause(bool status) {
  }


  private void UnzipExpansions() {

    printData = "Unpacking game content...";

    PlayPhone.Expansion[] localExpansions 
    = PlayPhone.Expansions.GetLocalExpansions (expansionType, false);  //main

    string expPath = GooglePlayDownloader.GetExpansionFilePath ();
    string patchPath = expPath + "/" + expansionName;

    // Unpacks only when the content for the local version is not already present.
    if (!HasUnzippedExpansion (localExpansions [0])) {
      StartCoroutine(AsyncUnzipExpansion(expPath
        , patchPath, localExpansions[0]));
    }
  }

  private void DownloadGoogle() {
    string expPath = GooglePlayDownloader.GetExpansionFilePath();
    // A null path means external storage is unavailable; since OnGUI keeps calling this method,
    // the check repeats until storage appears.
    if (expPath == null) {
      printData = "External storage is not available!";
    } else {
      if (!bStartedDownload) {
        string mainPath = GooglePlayDownloader.GetMainOBBPath (expPath);


        // A non-null main path means the OBB is already on the device.
        if (mainPath != null) {
          string patchPath = GooglePlayDownloader.GetPatchOBBPath (expPath);

          Debug.Log("expPath = " + expPath);
          Debug.Log("Main = " + mainPath);
          Debug.Log("Main = " + mainPath.Substring(expPath.Length));
          Debug.Log("DAtaPah: " + Application.dataPath);


          bStartedDownload = true;


          Debug.Log ("Got obb, loading game");
          // When the app's data path is the OBB itself, its content is already mounted and the
          // scene can load directly.
          if (Application.dataPath == mainPath) {
            LoadMainGame ();
          } else {
            //download the file
            StartCoroutine (loadGame (mainPath));
          }
        } else {
          //Make a call to download the obb in Google
          if (bFirstTry) {
            DebugOut.Log ("fetching obb");
            bFirstTry = false;
            // Starts the Google Play download; later GUI passes look for mainPath again and
            // continue once the file exists.
            GooglePlayDownloader.FetchOBB ();
          }
        }
      }
    }
  }

  IEnumerator loadGame (string mainPath)
  {
    string uri = "file://" + mainPath ;
    DebugOut.Log("downloading " + uri);

    // Reads the local OBB through a file URI with cache version 0, and the yield waits until it
    // finishes.
    WWW www = WWW.LoadFromCacheOrDownload (uri,0);
 
    yield return www;
    if (www.error != null) {
      DebugOut.LogError ("OBB Download Error - " + www.error);
      printData = "Install error. Please restart.";
    } else {
      DebugOut.Log ("Loading main game!");
      LoadMainGame ();
    }
    
    
  }

  private void LoadMainGame () {
    Debug.Log ("DLOBB: Loading main game");

    // The key is deleted first, so the HasKey check below finds nothing and
    // usingSynchronousLoading keeps its current value.
    PlayerPrefs.DeleteKey ("use_synchronous_loading");

    if (PlayerPrefs.HasKey ("use_synchronous_loading")) {
      usingSynchronousLoading = useSynchronousLoading = PlayerPrefs.GetInt ("use_synchronous_loading") == 0 ? false : true;
    }

    if (usingSynchronousLoading) {
      Application.LoadLevel(gameScene);
    } else {
      // Keeps this object, and loadOperation with it, alive across the asynchronous scene switch.
      DontDestroyOnLoad(gameObject);

      DebugOut.Log ("Loading game scene: OBB Downloader");
      loadOperation = Application.LoadLevelAsync(gameScene);
    }
    // Hides the status label in OnGUI from now on.
    startedGameLoad = true;
  }
}
