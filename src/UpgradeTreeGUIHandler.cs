/*
 * Runs the menu scene: the main menu, intro comic, stage map, upgrade tree, buy-credits window,
 * settings, tutorial and final screen. Each screen is a CustomGUIComposer component on this
 * object. Start picks the first screen from the static flags and the player's stage, then sets
 * texture quality, audio, map progress and the Soomla store event hooks. ShowGUI and HideGUI queue
 * a GuiSlide for a composer's first element, and Update moves each queued slide every frame. The
 * On... handlers change the state field, swap screens and edit the shared Player, while coroutines
 * animate the map reveal and the comic.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Soomla.Store;

public class UpgradeTreeGUIHandler : MonoBehaviour
{
    /// <summary>
    /// Which screen is active. Update only reacts to taps while the value is map.
    /// </summary>
    public enum MainMenuState
    {
        mainMenu,
        comics,
        tutorial,
        showMap,
        map,
        upgradeTree,
        final,
        settings
    }
    private const string liteVersionID = "com.welviro.ABD_lite";
    private const string fullVersionID = "com.welviro.ABD_full";

    /// <summary>
    /// The screen edge a panel slides in from or out to. ShowGUI first places the panel past that
    /// edge, and HideGUI makes it the target.
    /// </summary>
    private enum guiShowHideType
    {
        fromLeft,
        fromRight,
        fromTop,
        fromBottom
    }

    /// <summary>
    /// One pending slide. target is the rect that Elements[0] of guiToUpdate ends at. The struct is
    /// copied into the list, but guiToUpdate is a component reference, so moves still reach the
    /// real composer.
    /// </summary>
    private struct GuiSlide
    {
        public CustomGUIComposer guiToUpdate;
        public guiShowHideType type;
        public Rect target;

        public GuiSlide(CustomGUIComposer guiToUpdate, guiShowHideType type, Rect target)
        {
            this.guiToUpdate = guiToUpdate;
            this.type = type;
            this.target = target;
        }
    }

    // Mesurements
    public const int mesu_life = 2;
    public const int mesu_template = 3;
    public const int metr_wins = 19;
    public const int metr_looses = 20;



    /// <summary>
    /// Smoothing time passed to SmoothDamp in UpdateGUIShowing. A smaller value makes panels arrive
    /// sooner.
    /// </summary>
    private const float menuShowSpeed = 0.05f;

    /// <summary>
    /// Stage recorded when Continue is pressed. Start compares it with the current stage so the map
    /// reveal for a new region plays once, not on every return to the menu.
    /// </summary>
    public static int prevLevel;
    /// <summary>
    /// Static, so it survives Application.LoadLevel. While false, starting the game plays the comic
    /// instead of opening the map.
    /// </summary>
    public static bool gameStarted = false;
    /// <summary>
    /// One-shot request for Start to open the main menu. Start clears it when it uses it.
    /// </summary>
    public static bool showMmenu = false;

    private MainMenuState state;

    /// <summary>
    /// Filled in Start by component index, so the order of the CustomGUIComposer components on the
    /// object decides which screen each field holds.
    /// </summary>
    private CustomGUIComposer upgradeTreeGUI = null,
                                       mainMenuGUI = null,
                                       buyCreditsWindow = null,
                                       mapGUI = null,
                                       finGUI = null,
                                       lvlDescriptionGUI = null,
                                       tutorialGUI = null,
                                       settingsGUI = null,
                                       confirmPesetProgressGUI = null;


    /// <summary>
    /// Holds at most one entry per composer, because ShowGUI and HideGUI remove the old entry
    /// before adding a new one.
    /// </summary>
    private List<GuiSlide> GuisToUpdate = new List<GuiSlide>();

    /// <summary>
    /// The three tutorial pages. Exactly one is enabled at a time, and OnTutorialNext moves through
    /// them.
    /// </summary>
    private CustomGUIElement[] tutorials;

    private Player player = null;
    private CustomGUIElement selectedNode = null;
    private CustomGUIElement btn_GetCredits = null;

    /// <summary>
    /// Player property resolved from selectedNode's name without its "tn_" prefix. It is null when
    /// nothing valid is selected.
    /// </summary>
    private PlayerProperty selectedProp = null;

    /// <summary>
    /// Name of the "grp_" group whose nodes CheckTreeNodes refreshes after a category change or an
    /// upgrade.
    /// </summary>
    private string currentCategory = null;

    private float dispTime, hidTime;

    public GameObject LoadingScreen;

    private AudioSource audioSourceSounds,
                        audioSourseMusic;

    public AudioClip clickItemSound,
                     upgradeClickSound,
                      completeGameMusic;

    public TextAsset textsFile;

    public TextMesh startTextMesh,
                    tapToSkip;

    public Transform map_Path;
    /// <summary>
    /// _CutOut value for each map region. The region index is (stage - 1) / 20, so stage 45 reads
    /// entry 2.
    /// </summary>
    public float[] mapPathPercentage;

    /// <summary>
    /// Map markers indexed by the same region index. The first and last markers are always active.
    /// </summary>
    public GameObject[] map_Points;

    private float mapPathPercent;

    public Transform traectory;
    public SpriteRenderer shipPoint;

    /// <summary>
    /// Empties the store's local "credits" balance, so a later purchase leaves only the bought
    /// amount there.
    /// </summary>
    private void onSoomlaMarketInit(){
        int curBalance = StoreInventory.GetItemBalance("credits");
        StoreInventory.TakeItem("credits", curBalance);
    }

    /// <summary>
    /// Adds the whole store "credits" balance to the player's money. This relies on OnBuyCredits
    /// emptying that balance before BuyItem.
    /// </summary>
    public void onMarketPurchase(PurchasableVirtualItem pvi, string purchaseToken, string payload, string orderId){
        player.SetMoney(player.money + StoreInventory.GetItemBalance("credits"));
    }

    /// <summary>
    /// Copies the market description and price of the four credit packs into the buy window's
    /// buttons and labels. An empty market string leaves the existing text. It runs after the
    /// RefreshMarketItemsDetails request made in OnGetCreditsPressed.
    /// </summary>
    private void onSoomlaMarketItemsRefreshFinished(List<MarketItem> items ){
        
        string newDescription = ((PurchaseWithMarket)StoreInfo.GetPurchasableItemWithProductId("credits_pack_1_t").PurchaseType).MarketItem.MarketDescription;
        if ( newDescription != string.Empty ) buyCreditsWindow.GetGUIElementByName("btn_Buy_1").text = newDescription;
        
        string newPrice = ((PurchaseWithMarket)StoreInfo.GetPurchasableItemWithProductId("credits_pack_1_t").PurchaseType).MarketItem.MarketPriceAndCurrency;
        if ( newPrice != string.Empty ) buyCreditsWindow.GetGUIElementByName("lbl_Buy_1").text = newPrice;
                                
        newDescription = ((PurchaseWithMarket)StoreInfo.GetPurchasableItemWithProductId("credits_pack_2_t").PurchaseType).MarketItem.MarketDescription;
        if ( newDescription != string.Empty ) buyCreditsWindow.GetGUIElementByName("btn_Buy_2").text = newDescription; 
        
       newPrice = ((PurchaseWithMarket)StoreInfo.GetPurchasableItemWithProductId("credits_pack_2_t").PurchaseType).MarketItem.MarketPriceAndCurrency;
        if ( newPrice != string.Empty ) buyCreditsWindow.GetGUIElementByName("lbl_Buy_2").text = newPrice;
        
        newDescription = ((PurchaseWithMarket)StoreInfo.GetPurchasableItemWithProductId("credits_pack_3_t").PurchaseType).MarketItem.MarketDescription;
        if ( newDescription != string.Empty ) buyCreditsWindow.GetGUIElementByName("btn_Buy_3").text = newDescription;
        
        newPrice = ((PurchaseWithMarket)StoreInfo.GetPurchasableItemWithProductId("credits_pack_3_t").PurchaseType).MarketItem.MarketPriceAndCurrency;
        if ( newPrice != string.Empty ) buyCreditsWindow.GetGUIElementByName("lbl_Buy_3").text = newPrice;
        
        newDescription = ((PurchaseWithMarket)StoreInfo.GetPurchasableItemWithProductId("credits_pack_4_t").PurchaseType).MarketItem.MarketDescription;
        if ( newDescription != string.Empty ) buyCreditsWindow.GetGUIElementByName("btn_Buy_4").text = newDescription;
                                
        newPrice = ((PurchaseWithMarket)StoreInfo.GetPurchasableItemWithProductId("credits_pack_4_t").PurchaseType).MarketItem.MarketPriceAndCurrency;
        if ( newPrice != string.Empty )  buyCreditsWindow.GetGUIElementByName("lbl_Buy_4").text = newPrice;
    }

    /// <summary>
    /// Ends the analytics session on quit. Any exception is swallowed so quitting always goes on.
    /// </summary>
    private void OnApplicationQuit(){
        try{
            analytics.StopSession();
        }catch{
            
        }
    }

    // Init
    private void Start()
    {
        // Analytics calls are wrapped in try blocks here, so an analytics failure cannot stop the
        // menu from starting.
        try{
            analytics.LogScreen("Menu");
        }catch{
            
        }
        
        player = Player.curPlayerInstance;

        // Unity's masterTextureLimit of 0 means full texture size, 1 half and 2 a quarter. Larger
        // screens allow sharper textures: 1280x720 gives 0, 800x480 gives 1 and 480x320 gives 2.
        if(Screen.height > 1024 || Screen.width > 1024){
            MaxQuality = 0;
        }else if(Screen.height > 512 || Screen.width > 512){
            MaxQuality = 1;
        }else{
            MaxQuality = 2;
        }
        
        // A saved quality is kept only if it is no sharper than the screen allows. For example,
        // MaxQuality 1 with a saved 0 falls back to 1, and that value is saved back.
        if(PlayerPrefs.HasKey(player.playerName + "_quality") && PlayerPrefs.GetInt(player.playerName + "_quality") >= MaxQuality){
            QualitySettings.masterTextureLimit = PlayerPrefs.GetInt(player.playerName + "_quality");
        }else{
            QualitySettings.masterTextureLimit = MaxQuality;
            player.SetQuality(MaxQuality);
        }
        
        // The handlers are attached before Initialize so the store-initialized event is not
        // missed. A store failure is ignored and the menu still loads.
        try{
            StoreEvents.OnSoomlaStoreInitialized += onSoomlaMarketInit;
            StoreEvents.OnMarketItemsRefreshFinished += onSoomlaMarketItemsRefreshFinished;
            StoreEvents.OnMarketPurchase += onMarketPurchase;
            SoomlaStore.Initialize(new Soomla_InGameProducts());
        }catch{
            
        }
                
        upgradeTreeGUI = this.GetComponents<CustomGUIComposer>()[0];
        mainMenuGUI    = this.GetComponents<CustomGUIComposer>()[1];
        buyCreditsWindow = this.GetComponents<CustomGUIComposer>()[2];
        mapGUI = this.GetComponents<CustomGUIComposer>()[3];
        finGUI = this.GetComponents<CustomGUIComposer>()[4];
        lvlDescriptionGUI = this.GetComponents<CustomGUIComposer>()[5];
        tutorialGUI = this.GetComponents<CustomGUIComposer>()[6];
        settingsGUI = this.GetComponents<CustomGUIComposer>()[7];
        confirmPesetProgressGUI = this.GetComponents<CustomGUIComposer>()[8];

        // Starts the tutorial on its first page.
        tutorials = new CustomGUIElement[3]{tutorialGUI.GetGUIElementByName("frm_Tutorial1"),
                                            tutorialGUI.GetGUIElementByName("frm_Tutorial2"),
                                            tutorialGUI.GetGUIElementByName("frm_Tutorial3")};
        tutorials[0].isEnabled = true;
        tutorials[1].isEnabled = false;
        tutorials[2].isEnabled = false;


        // The text asset holds '*'-separated chunks. Texts[0] is the comic text, and map regions
        // pick other chunks by index.
        Texts = textsFile.text.Split('*');

        for(int i = 0; i < Texts.Length; i++){
            // Removes the line breaks that follow each '*' so a chunk does not begin with an empty
            // line.
            if(Texts[i].Length > 0) Texts[i] = Texts[i].TrimStart('\n', '\r');
        }

        finGUI.GetGUIElementByName("btn_GetFullVersion").isEnabled = true;
        mainMenuGUI.GetGUIElementByName("btn_GetFullVersion").isEnabled = true;

        selectedNode = null;
        selectedProp = null;

        // The PW group is the category shown when the tree first opens. It matches the default
        // that OnMapPressed restores.
        currentCategory = "grp_PWNodes";

        upgradeTreeGUI.GetGUIElementByName("frm_Money").text = "$ "+player.money.ToString();
        upgradeTreeGUI.GetGUIElementByName("lbl_Stage").text = "DAY - "+player.stage.ToString();

        // Refreshes the level labels of that group's nodes before the tree can be seen.
        CheckTreeNodes(currentCategory);

        upgradeTreeGUI.GetGUIElementByName("frm_Description").text = "Description";
        btn_GetCredits = upgradeTreeGUI.GetGUIElementByName("btn_GetCredits");

        dispTime = Time.time;
        hidTime = 0.0f;

        // The get-credits button starts disabled here.
        btn_GetCredits.isEnabled = false;
        if(player.muteSound){
            settingsGUI.GetGUIElementByName("lbl_SoundOn").text = "off";
        }else{
            settingsGUI.GetGUIElementByName("lbl_SoundOn").text = "on";
        }
        if(player.muteMusic){
            settingsGUI.GetGUIElementByName("lbl_MusicOn").text = "off";
        }else{
            settingsGUI.GetGUIElementByName("lbl_MusicOn").text = "on";
        }

        // The main-menu toggles mirror the saved mute flags.
        mainMenuGUI.GetGUIElementByName("tgl_Sound").toggleState = player.muteSound;
        mainMenuGUI.GetGUIElementByName("tgl_Music").toggleState = player.muteMusic;


        if(player.quality == 0){
            settingsGUI.GetGUIElementByName("lbl_QualityOn").text = "high";
        }else if(player.quality == 1){
            settingsGUI.GetGUIElementByName("lbl_QualityOn").text = "mid";
        }else if(player.quality == 2){
            settingsGUI.GetGUIElementByName("lbl_QualityOn").text = "low";
        }

        // Makes sure audio is not left paused when this scene starts.
        AudioListener.pause = false;

        // Component order matters: the first AudioSource plays music and the second plays effects.
        audioSourseMusic  = this.GetComponents<AudioSource>()[0];
        audioSourceSounds = this.GetComponents<AudioSource>()[1];

        // Music ignores AudioListener.volume, so muting sound (volume 0) leaves music playing.
        // Music is muted through the source's own mute flag instead.
        audioSourseMusic.ignoreListenerVolume = true;

        if(player.muteMusic) audioSourseMusic.mute = true;
        if(player.muteSound){
            AudioListener.volume = 0.0f;
        }else{
            AudioListener.volume = 1.0f;
        }

        audioSourseMusic.Play( );
        tapToSkip.gameObject.SetActive(false);

        // Width over height, used below to fit the camera to the screen width.
        float screenRatio = (float)Screen.width / Screen.height;

        // Установка показываемой стадии - флап либо меню карты
        if(player.stage == 41){
            // Stage 41 opens the final screen. The return at the end of this branch skips all map
            // setup below.
            state = MainMenuState.final;
            try{
                analytics.LogEvent (new EventHitBuilder()
                                        .SetEventCategory ("Game")
                                        .SetEventAction ("Final")
                                   );
            }catch{
                
            }
            Camera.main.transform.position = new Vector3(30.0f, 0.0f, -10.0f);
            // A size of 10 / ratio fits 20 world units across. For 16:9 that gives 5.625; for 4:3
            // it would be 7.5.
            Camera.main.orthographicSize = 10.0f/screenRatio;

            // чтоб влезало обай варианта меню 
            if(Camera.main.orthographicSize > 7.2f) Camera.main.orthographicSize = 7.2f;
            // After the clamp, the y value keeps the camera's top edge at 7.2, since y + size =
            // 7.2. With a size of 5.625, y becomes 1.575.
            Camera.main.transform.position = new Vector3(30.0f, 7.2f - Camera.main.orthographicSize, -10.0f);
            
            StartCoroutine(ShowFinal());

            ShowGUI(finGUI, guiShowHideType.fromBottom);

            audioSourseMusic.clip = completeGameMusic; 
            audioSourseMusic.Play();
            return;

        }else if(!gameStarted || showMmenu){
            showMmenu = false;
            state = MainMenuState.mainMenu;
            upgradeTreeGUI.enabled = false;
            buyCreditsWindow.enabled = false;
            mapGUI.enabled = false;
            mainMenuGUI.enabled = true;
        }else if((player.stage - 1) % 20 == 0 && prevLevel != player.stage){
            state = MainMenuState.showMap;
            StartCoroutine(ShowMap());
        }else{
            state = MainMenuState.upgradeTree;
            ShowGUI(upgradeTreeGUI, guiShowHideType.fromTop);
        }

        // Hides every marker, then turns on only the ones that match progress.
        foreach(GameObject go in map_Points){
            go.SetActive(false);
        }

        map_Points[0].SetActive(true);
        map_Points[map_Points.Length - 1].SetActive(true);

        // Above stage 180 the last marker's collider is enabled, so it can be tapped on the map.
        if(player.stage > 180){
            map_Points[map_Points.Length - 1].collider2D.enabled = true;
        }


        // Draws the path up to the current region. For stage 61 the index is 3.
        map_Path.renderer.material.SetFloat("_CutOut", mapPathPercentage[(player.stage - 1)/20]);

        // Markers between the first and the current region are active but fully transparent. For
        // stage 61, markers 1 and 2 are invisible and marker 3 is shown.
        for(int i = 1; i < (player.stage - 1)/20; ++i){
            map_Points[i].SetActive(true);
            map_Points[i].GetComponent<SpriteRenderer>().color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
        }
        map_Points[(player.stage - 1)/20].gameObject.SetActive(true);



        // For a reveal, the path goes back to the previous region and that region's marker is made
        // opaque, so ShowMap can animate forward from there.
        if(state == MainMenuState.showMap){
            map_Path.renderer.material.SetFloat("_CutOut", mapPathPercentage[(player.stage - 1)/20 - 1]);
            map_Points[(player.stage - 1)/20 - 1].GetComponent<SpriteRenderer>().color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
        }

        // Fits 20 world units across and puts the bottom edge at y = -10, since position.y - size
        // = -10.
        Camera.main.orthographicSize = 10.0f/screenRatio;
        Camera.main.transform.position = new Vector3(0.0f, -10.0f + 10.0f/screenRatio, -10.0f);
        // A cutout of -0.1 hides the whole trajectory. The ship marker stays hidden until the
        // comic shows it.
        traectory.renderer.material.SetFloat("_CutOut", -0.1f);
        shipPoint.gameObject.SetActive(false);
    }

    /// <summary>
    /// Tree nodes are named "tn_" plus a property name, and their first child is the level label.
    /// If no property matches, the node is treated as a group and its children are checked
    /// recursively. A locked property shows "locked". Otherwise the label style depends on whether
    /// the level is zero, and "max" replaces the number once the level reaches maxLevel. A maxLevel
    /// of 0 means there is no cap.
    /// </summary>
    private void checkTreeNode(CustomGUIElement node)
    {
        string propName = node.name.Replace("tn_", string.Empty);
        PlayerProperty prop = player.GetPropByName(propName);
        if(prop != null){
            node.chidren[0].text = prop.level.ToString();
            if(player.isPropLocked(prop)){
                node.isLocked = true;
                node.chidren[0].styleName = "treeLabelLocked";
                node.chidren[0].text = "locked";
            }else{
                node.isLocked = false;
                if(prop.level == 0){
                    node.chidren[0].styleName = "treeLabelZero";
                }else{
                    node.chidren[0].styleName = "treeLabelActive";
                }

                if(prop.maxLevel > 0 && prop.level >= prop.maxLevel){
                    node.chidren[0].text = "max";
                }
            }
        }else{
            foreach(CustomGUIElement el in node.chidren){
                checkTreeNode(el);
            }
        }
    }

    /// <summary>
    /// Checks only the group's direct children. Deeper nodes are reached through the recursion in
    /// checkTreeNode.
    /// </summary>
    private void CheckTreeNodes(string groupName)
    {
        CustomGUIElement el = upgradeTreeGUI.GetGUIElementByName(groupName);
        foreach(CustomGUIElement node in el.chidren){
            checkTreeNode(node);
        }
    }

    /// <summary>
    /// Enables the composer and places its root one panel-size past the chosen edge, then queues a
    /// slide to (0,0). For fromTop with a height of 300, the root starts at y = -300. Any pending
    /// slide for the same composer is replaced.
    /// </summary>
    private void ShowGUI(CustomGUIComposer gui, guiShowHideType type = guiShowHideType.fromTop){
        gui.enabled = true;
        if(type == guiShowHideType.fromTop){
            gui.Elements[0].rect = new Rect(0.0f, -gui.Elements[0].rect.height, gui.Elements[0].rect.width, gui.Elements[0].rect.height);
        }else if(type == guiShowHideType.fromBottom){
            gui.Elements[0].rect = new Rect(0.0f, gui.Elements[0].rect.height, gui.Elements[0].rect.width, gui.Elements[0].rect.height);
        }else if(type == guiShowHideType.fromLeft){
            gui.Elements[0].rect = new Rect(-gui.Elements[0].rect.width, 0.0f, gui.Elements[0].rect.width, gui.Elements[0].rect.height);
        }else{
            gui.Elements[0].rect = new Rect(gui.Elements[0].rect.width, 0.0f, gui.Elements[0].rect.width, gui.Elements[0].rect.height);
        }

        // The loop must break right after Remove, because changing a List while a foreach is
        // enumerating it throws on the next step.
        foreach(GuiSlide guiA in GuisToUpdate){
            if(guiA.guiToUpdate == gui){
                GuisToUpdate.Remove(guiA);
                break;
            }
        }

        GuisToUpdate.Add(new GuiSlide(gui, type, new Rect(0.0f, 0.0f, gui.Elements[0].rect.width, gui.Elements[0].rect.height)));
    }

    /// <summary>
    /// Unlike ShowGUI, the panel is not moved now. Only the target is set past the chosen edge, and
    /// UpdateGUIShowing disables the composer when the panel gets there.
    /// </summary>
    private void HideGUI(CustomGUIComposer gui, guiShowHideType type = guiShowHideType.fromTop){
        Rect targetRect;
        if(type == guiShowHideType.fromTop){
            targetRect = new Rect(0.0f, -gui.Elements[0].rect.height, gui.Elements[0].rect.width, gui.Elements[0].rect.height);
        }else if(type == guiShowHideType.fromBottom){
            targetRect = new Rect(0.0f, gui.Elements[0].rect.height, gui.Elements[0].rect.width, gui.Elements[0].rect.height);
        }else if(type == guiShowHideType.fromLeft){
            targetRect = new Rect(-gui.Elements[0].rect.width, 0.0f, gui.Elements[0].rect.width, gui.Elements[0].rect.height);
        }else{
            targetRect = new Rect(gui.Elements[0].rect.width, 0.0f, gui.Elements[0].rect.width, gui.Elements[0].rect.height);
        }

        foreach(GuiSlide guiA in GuisToUpdate){
            if(guiA.guiToUpdate == gui){
                GuisToUpdate.Remove(guiA);
                break;
            }
        }

        GuisToUpdate.Add(new GuiSlide(gui, type, targetRect));
    }

    /// <summary>
    /// Moves every queued panel one SmoothDamp step toward its target. vel starts at zero on each
    /// call, so each frame eases from rest.
    /// </summary>
    private void UpdateGUIShowing(){
        foreach(GuiSlide gui in GuisToUpdate){
            Vector3 vel = Vector3.zero;
            Vector3 currPos = new Vector3(gui.guiToUpdate.Elements[0].rect.x, gui.guiToUpdate.Elements[0].rect.y);
            Vector3 targetPos = new Vector3(gui.target.x, gui.target.y);

            Vector3 newPos = Vector3.SmoothDamp(currPos, targetPos, ref vel, menuShowSpeed);

            gui.guiToUpdate.Elements[0].rect.x = newPos.x;
            gui.guiToUpdate.Elements[0].rect.y = newPos.y;

            // Within 0.2 of the target the panel snaps to it. A target other than (0,0) means a
            // hide, so the composer is disabled. The break after removing the entry also stops the
            // other slides from moving for the rest of this frame.
            if((Vector3.Distance(newPos, targetPos)) < 0.2f){
                gui.guiToUpdate.Elements[0].rect = gui.target;
                if(gui.target.x != 0.0f || gui.target.y != 0.0f) gui.guiToUpdate.enabled = false;
                GuisToUpdate.Remove(gui);
                break; 
            }
        }
    }

    private void Update()
    {
        UpdateGUIShowing();
        
        // The money label is refreshed every frame the tree is shown, so purchases made by store
        // callbacks appear without an explicit update.
        if(upgradeTreeGUI.enabled)
            upgradeTreeGUI.GetGUIElementByName("frm_Money").text = "$ "+player.money.ToString();

        if(state == MainMenuState.map){
            if(Input.GetMouseButtonUp(0))
            {
                // A 2D raycast with a zero direction returns the collider under the touched point.
                RaycastHit2D selected = Physics2D.Raycast(Camera.main.ScreenToWorldPoint(Input.mousePosition), Vector2.zero);
                if(selected.collider != null){
                    // The region index is the last character of the collider's name. A name ending
                    // in '3' shows Texts[3], so only indexes 0 to 9 can be reached.
                    int stage = int.Parse(selected.collider.name.Substring(selected.collider.name.Length - 1, 1));

                    lvlDescriptionGUI.GetGUIElementByName("frm_lvlDescriptionWindow").text = Texts[stage];
                    HideGUI(mapGUI);
                    ShowGUI(lvlDescriptionGUI, guiShowHideType.fromBottom);

                    // Leaving the map state makes further taps do nothing until
                    // OnLvlDescriptionClose sets the state back to map.
                    state = MainMenuState.showMap; 
                }
            }
        }

    }

    private string[] Texts;

    /// <summary>
    /// Shows the previous marker opaque and hides the two sprites of the new marker. After a
    /// one-second pause, each 0.04 s step grows the path by 0.005, fades the old marker out and
    /// fades the new one in by 0.1 per step. The loop ends when no part changes any more. A path
    /// gap of 0.2, for example, takes 40 steps, about 1.6 s. Then the region's description slides
    /// up.
    /// </summary>
    IEnumerator ShowMap()
    {
        Color c1 = new Color(1.0f, 1.0f, 1.0f, 1.0f);
        SpriteRenderer sp1 = map_Points[(player.stage - 1)/20 - 1].GetComponent<SpriteRenderer>();
        sp1.color = c1;
        Color c2 = new Color(1.0f, 1.0f, 1.0f, 0.0f);
        // The new marker must have at least two SpriteRenderers among itself and its children,
        // because both are faded together.
        SpriteRenderer[] sp2 = map_Points[(player.stage - 1)/20].GetComponentsInChildren<SpriteRenderer>();
        sp2[0].color = c2;
        sp2[1].color = c2;

        yield return new WaitForSeconds(1.0f);

        bool changing = true;

        float t = map_Path.renderer.material.GetFloat("_CutOut");

        while(changing){
            changing = false;
            if(t < mapPathPercentage[(player.stage - 1)/20]){
                t += 0.005f;
                map_Path.renderer.material.SetFloat("_CutOut", Mathf.Min(mapPathPercentage[(player.stage - 1)/20], t));
                changing = true;
            }

            // When the previous region is index 0, the first marker is left visible instead of
            // faded.
            if((player.stage - 1)/20 - 1 != 0 && c1.a > 0.0f){
                c1.a -= 0.1f;
                sp1.color = c1;
                changing = true;
            }
            if(c2.a < 1.0f){
                c2.a += 0.1f;
                sp2[0].color = c2;
                sp2[1].color = c2;
                changing = true;
            }

            yield return new WaitForSeconds(0.04f);
        }

        lvlDescriptionGUI.GetGUIElementByName("frm_lvlDescriptionWindow").text = Texts[(player.stage - 1)/20];
        ShowGUI(lvlDescriptionGUI, guiShowHideType.fromBottom);
    }

    /// <summary>
    /// Saves the camera size and position set by Start as targets, then zooms in to size 5 at y =
    /// 5. The intro text fades in, waits up to 15 s, and then the ship appears. Next the camera
    /// eases back while the trajectory draws and the text fades. When all three are done, the map
    /// opens and the trajectory and ship fade out. Any key finishes a fade or skips the wait.
    /// </summary>
    IEnumerator ShowComics( )
    {
        Camera cam = Camera.main;
        tapToSkip.gameObject.SetActive(true);
        float targetCamSize = cam.orthographicSize;
        float camSizeChangeSpeed = 0.0f;
        Vector3 targetCamPos = cam.transform.position;
        Vector3 camMoveSpeed = Vector3.zero;
        cam.orthographicSize = 5.0f;
        cam.transform.position = new Vector3(0.0f, 5.0f, -10.0f);

        float smooth = 1.0f;
        
        startTextMesh.text = Texts[0];
        Color c = startTextMesh.color;
        c.a = 0.0f;
        while(c.a < 1.0f){
            // With smooth at 1, alpha rises by 0.01 per step, about 100 steps.
            c.a += 0.01f / smooth;
            startTextMesh.color = c;
            tapToSkip.color = c;
            if(Input.anyKeyDown){
                c.a = 1.0f;
                startTextMesh.color = c;
                tapToSkip.color = c;
                break;
            }
            yield return new WaitForSeconds(0.01f);
        }

        // The intro text stays for up to 15 seconds of game time unless a key is pressed.
        float t = Time.time;

        while((Time.time - t) < 15.0f){
            if(Input.anyKeyDown) break;
            yield return null;
        }

        tapToSkip.gameObject.SetActive(false);

        
        c = shipPoint.color;
        c.a = 0;
        shipPoint.gameObject.SetActive(true);
        while(c.a < 1.0f){
            c.a += (1.0f / smooth) * 0.04f;
            shipPoint.color = c;
            yield return new WaitForSeconds(0.01f);
        }
        c = startTextMesh.color;
        float traectoryPerc = 0.0f;
        // All three must finish: camera y and size within 0.1 of their targets, and the trajectory
        // cutout reaching 1.
        while(cam.transform.position.y > targetCamPos.y + 0.1f || 
                cam.orthographicSize < targetCamSize - 0.1f ||
                traectoryPerc < 1.0f){
            c.a -= 0.03f;
            startTextMesh.color = c;
            tapToSkip.color = c;
            cam.orthographicSize = Mathf.SmoothDamp(cam.orthographicSize, targetCamSize, ref camSizeChangeSpeed, smooth, Mathf.Infinity, Time.deltaTime);
            cam.transform.position = Vector3.SmoothDamp(cam.transform.position, targetCamPos, ref camMoveSpeed, smooth, Mathf.Infinity, Time.deltaTime);
            // At 0.45 per second the trajectory takes about 2.2 s to draw fully.
            traectoryPerc += (1.0f / smooth) * Time.deltaTime * 0.45f;
            traectory.renderer.material.SetFloat("_CutOut", traectoryPerc);
            yield return null;
        }
        ShowGUI(mapGUI);
        state = MainMenuState.map;

        // The trajectory material's colour is faded, and the same colour is given to the ship so
        // both disappear together.
        c = traectory.renderer.material.color;

        while(c.a > 0.0f){
            c.a -= 0.05f / smooth;
            traectory.renderer.material.color = c;
            shipPoint.color = c;
            yield return new WaitForSeconds(0.01f);
        }
    }

    /// <summary>
    /// Waits one second and does nothing else.
    /// </summary>
    IEnumerator ShowFinal()
    {
        yield return new WaitForSeconds(1.0f);
    }

    /// <summary>
    /// Only the group whose name matches the pressed button stays enabled. The selection, price and
    /// description are cleared so no stale property can be upgraded. "btn_SWNodes" maps to the
    /// group "grp_SWNodes".
    /// </summary>
    void OnSelectCategory(CustomGUIElement element)
    {
        upgradeTreeGUI.GetGUIElementByName("grp_PWNodes").isEnabled  = (element.name == "btn_PWNodes");
        upgradeTreeGUI.GetGUIElementByName("grp_SWNodes").isEnabled  = (element.name == "btn_SWNodes");
        upgradeTreeGUI.GetGUIElementByName("grp_DefNodes").isEnabled = (element.name == "btn_DefNodes");

        if(selectedNode != null) selectedNode.toggleState = false;
        selectedNode = null;
        selectedProp = null;
        upgradeTreeGUI.GetGUIElementByName("lbl_Price").text = string.Empty;
        upgradeTreeGUI.GetGUIElementByName("frm_Description").text = "Description";

        currentCategory = element.name.Replace("btn", "grp");
        CheckTreeNodes(currentCategory);

        AudioTools.PlaySound(audioSourceSounds, clickItemSound);
    }

    /// <summary>
    /// Builds the price and description for the chosen node. A locked property instead lists its
    /// unlock requirements.
    /// </summary>
    void OnTNSelected(CustomGUIElement element)
    {
        selectedNode = element;

        if(selectedNode != null){
            string propName = selectedNode.name.Replace("tn_", string.Empty);
            selectedProp = player.GetPropByName(propName);
        }else{
            selectedProp = null;
        }

        if(selectedProp != null){
            if(!player.isPropLocked(selectedProp)){
                if(selectedProp.maxLevel > 0 && selectedProp.level >= selectedProp.maxLevel){
                    upgradeTreeGUI.GetGUIElementByName("lbl_Price").text = string.Empty;
                }else{
                    upgradeTreeGUI.GetGUIElementByName("lbl_Price").text = "$" + selectedProp.CurPrice.ToString();
                }

                string upgradeMarketString = "\n";

                // Properties with exactly one value show "current:" and "next:" with their
                // measure. Others show only the description.
                if(selectedProp.GetValues(false).Length == 1){
                    upgradeMarketString += "current:" + selectedProp.GetValues(false)[0] + 
                                    selectedProp.Math[0].measure + "; next:" +
                                    selectedProp.GetValues(true)[0] +
                                    selectedProp.Math[0].measure;
                }

                // At max level the next-value text is replaced, keeping the current value only for
                // single-value properties.
                if(selectedProp.maxLevel > 0 && selectedProp.level >= selectedProp.maxLevel){
                    if(selectedProp.GetValues(false).Length != 1){
                        upgradeMarketString = "\n<color=#00ee00ff>Max level achieved.</color>";
                    }else{
                        upgradeMarketString = "\ncurrent:" + selectedProp.GetValues(false)[0] +
                                                selectedProp.Math[0].measure + " <color=#00ee00ff>Max level achieved.</color>";
                    }
                }
                

                upgradeTreeGUI.GetGUIElementByName("frm_Description").text = selectedProp.description + upgradeMarketString;
            }else{
                upgradeTreeGUI.GetGUIElementByName("lbl_Price").text = string.Empty;
                string props = string.Empty;
                foreach(KeyValuePair<string, string> prop in player.getLockPropsMap(selectedProp)){
                    // Builds each requirement from the named node's text with runs of spaces
                    // collapsed, as "text=value; ". The Unity rich-text color tags colour the
                    // list.
                    props += upgradeTreeGUI.GetGUIElementByName("tn_" + prop.Key).text.Replace("   ", " ").Replace("  ", string.Empty) + "=" + prop.Value + "; ";
                }
                upgradeTreeGUI.GetGUIElementByName("frm_Description").text = selectedProp.description + "\nneed: <color=#ff0000ff>" + props + "</color>";
            }
        }else{
            upgradeTreeGUI.GetGUIElementByName("lbl_Price").text = string.Empty;
            upgradeTreeGUI.GetGUIElementByName("frm_Description").text = string.Empty;
        }

        AudioTools.PlaySound(audioSourceSounds, clickItemSound);
    }

    /// <summary>
    /// Resets the tree to the PW category before hiding it, so it opens in the default state next
    /// time.
    /// </summary>
    void OnMapPressed(CustomGUIElement element)
    {
        AudioTools.PlaySound(audioSourceSounds, clickItemSound);
        upgradeTreeGUI.GetGUIElementByName("btn_PWNodes").toggleState = true;
        OnSelectCategory(upgradeTreeGUI.GetGUIElementByName("btn_PWNodes"));
        HideGUI(upgradeTreeGUI);
        ShowGUI(mapGUI);
        state = MainMenuState.map;
    }

    /// <summary>
    /// The checks run in this order. selectedProp is tested first because it and selectedNode are
    /// set together in OnTNSelected, which makes the selectedNode access safe afterwards. Money is
    /// taken before the level rises, and re-selecting the node refreshes the price and description
    /// for the new level.
    /// </summary>
    void OnUpgradePressed(CustomGUIElement element)
    {
        if(selectedProp == null) return;
        if(selectedNode.isLocked) return;
        if(selectedProp.CurPrice > player.money) return;
        if(selectedProp.maxLevel > 0 && selectedProp.level >= selectedProp.maxLevel) return;

        player.SetMoney(player.money - selectedProp.CurPrice);
        player.SetPropLevel(selectedProp, selectedProp.level + 1);
        CheckTreeNodes(currentCategory);
        OnTNSelected(selectedNode);

        AudioTools.PlaySound(audioSourceSounds, upgradeClickSound);
    }

    void OnContinuePressed(CustomGUIElement element)
    {
        // Recording the stage here stops the map reveal from replaying when this scene loads again
        // at the same stage.
        prevLevel = player.stage;
        AudioTools.PlaySound(audioSourceSounds, clickItemSound);
        upgradeTreeGUI.enabled = false;
        LoadingScreen.SetActive(true);
        Application.LoadLevel(1);
    }

    /// <summary>
    /// Copies the player's money into the store "credits" balance by first taking the whole balance
    /// and then giving the money amount. The background store service is then started and item
    /// details are requested, which ends in onSoomlaMarketItemsRefreshFinished. The window opens
    /// even if the store calls fail.
    /// </summary>
    void OnGetCreditsPressed(CustomGUIElement element)
    {
        AudioTools.PlaySound(audioSourceSounds, clickItemSound);
        try{
            int curBalance = StoreInventory.GetItemBalance("credits");
            StoreInventory.TakeItem("credits", curBalance);
            StoreInventory.GiveItem("credits", player.money);
            SoomlaStore.StartIabServiceInBg();
            SoomlaStore.RefreshMarketItemsDetails();
        }catch{
            
        }
        ShowGUI(buyCreditsWindow);
    }

    /// <summary>
    /// Stops the background store service that was started when the window opened.
    /// </summary>
    void OnCreditsClose(CustomGUIElement element)
    {
        try{
            SoomlaStore.StopIabServiceInBg();
        }catch{
            
        }
        AudioTools.PlaySound(audioSourceSounds, clickItemSound);
        HideGUI(buyCreditsWindow);
    }

    /// <summary>
    /// The pack id comes from the button name's last character, so "btn_Buy_2" buys
    /// "CREDITS_PACK_2". Emptying the balance first lets onMarketPurchase add only the bought
    /// amount.
    /// </summary>
    void OnBuyCredits(CustomGUIElement element)
    {
        AudioTools.PlaySound(audioSourceSounds, clickItemSound);
        try{
            int curBalance = StoreInventory.GetItemBalance("credits");
            StoreInventory.TakeItem("credits", curBalance);
            string name = "CREDITS_PACK_" + element.name[element.name.Length - 1];
            StoreInventory.BuyItem(name);
        }catch{
            
        }
    }

    void OnMainMenuPressed(CustomGUIElement element)
    {
        AudioTools.PlaySound(audioSourceSounds, clickItemSound);
        HideGUI(mapGUI);
        ShowGUI(mainMenuGUI, guiShowHideType.fromRight);
        state = MainMenuState.mainMenu;
    }

    void OnPlayPressed(CustomGUIElement element)
    {
        AudioTools.PlaySound(audioSourceSounds, clickItemSound);
        HideGUI(mapGUI);
        ShowGUI(upgradeTreeGUI);
        state = MainMenuState.upgradeTree;
    }

    /// <summary>
    /// The first start plays the comic, which opens the map when it ends. Later starts go straight
    /// to the map.
    /// </summary>
    void OnStartGame()
    {
        AudioTools.PlaySound(audioSourceSounds, clickItemSound);
        HideGUI(mainMenuGUI, guiShowHideType.fromRight);

        if(!gameStarted){
            state = MainMenuState.comics;
            StartCoroutine(ShowComics());
        }else{
            ShowGUI(mapGUI);
            state = MainMenuState.map;
        }
        gameStarted = true;
    }

    /// <summary>
    /// Opens the store page for the id held in version.
    /// </summary>
    void OnRateGame()
    {
        AudioTools.PlaySound(audioSourceSounds, clickItemSound);
        string version = fullVersionID;

        version = liteVersionID;
        Application.OpenURL("market://details?id=" + version);
    }
    void OnExitGame()
    {
        Application.Quit();
    }

    /// <summary>
    /// Flips the whole-listener volume and saves the flag. Music is unaffected because its source
    /// ignores the listener volume.
    /// </summary>
    void OnSoundChanged(CustomGUIElement element)
    {
        AudioTools.PlaySound(audioSourceSounds, clickItemSound);

        if(!player.muteSound){
            settingsGUI.GetGUIElementByName("lbl_SoundOn").text = "off";
            AudioListener.volume = 0.0f;
            player.MuteSound(true);
        }else{
            settingsGUI.GetGUIElementByName("lbl_SoundOn").text = "on";
            AudioListener.volume = 1.0f;
            player.MuteSound(false);
        }
    }

    /// <summary>
    /// Music has its own mute on its AudioSource, kept separate from the sound toggle.
    /// </summary>
    void OnMusicChanged(CustomGUIElement element)
    {
        AudioTools.PlaySound(audioSourceSounds, clickItemSound);

        if(!player.muteMusic){
            settingsGUI.GetGUIElementByName("lbl_MusicOn").text = "off";
            audioSourseMusic.mute = true;
            player.MuteMusic(true);
        }else{
            settingsGUI.GetGUIElementByName("lbl_MusicOn").text = "on";
            audioSourseMusic.mute = false;
            player.MuteMusic(false);
        }
    }

    /// <summary>
    /// Resets saved progress and the static flags, then reloads scene 0. Start then sees
    /// gameStarted false and opens the main menu.
    /// </summary>
    void OnFinBack(CustomGUIElement element)
    {
        player = Player.ResetPlayerProgress();
        gameStarted = false;
        prevLevel = 0;
        LoadingScreen.SetActive(true);
        Application.LoadLevel(0);
    }

    void OnLvlDescriptionClose(CustomGUIElement element)
    {
        AudioTools.PlaySound(audioSourceSounds, clickItemSound);
        HideGUI(lvlDescriptionGUI, guiShowHideType.fromBottom);
        ShowGUI(mapGUI);
        state = MainMenuState.map;
    }

    void OnGetFullVersion(CustomGUIElement element)
    {
        AudioTools.PlaySound(audioSourceSounds, clickItemSound);
        Application.OpenURL("market://details?id=com.welviro.ABD_full"); 
    }

    /// <summary>
    /// The tutorial always reopens on its first page.
    /// </summary>
    void OnShowTutorial(CustomGUIElement element)
    {
        AudioTools.PlaySound(audioSourceSounds, clickItemSound);
        tutorials[0].isEnabled = true;
        tutorials[1].isEnabled = false;
        tutorials[2].isEnabled = false;

        HideGUI(mapGUI);
        ShowGUI(tutorialGUI, guiShowHideType.fromBottom);
        state = MainMenuState.tutorial;
    }

    void OnTutorialSkip(CustomGUIElement element)
    {
        AudioTools.PlaySound(audioSourceSounds, clickItemSound);
        HideGUI(tutorialGUI, guiShowHideType.fromBottom);
        ShowGUI(mapGUI);
        state = MainMenuState.map;
    }

    /// <summary>
    /// Cycles through the pages as 0 to 1 to 2 and back to 0.
    /// </summary>
    void OnTutorialNext(CustomGUIElement element)
    {
        AudioTools.PlaySound(audioSourceSounds, clickItemSound);
        if(tutorials[0].isEnabled){
            tutorials[0].isEnabled = false;
            tutorials[1].isEnabled = true;
        }else if(tutorials[1].isEnabled){
            tutorials[1].isEnabled = false;
            tutorials[2].isEnabled = true;
        }else if(tutorials[2].isEnabled){
            tutorials[2].isEnabled = false;
            tutorials[0].isEnabled = true;
        }
    }

    void OnShowSettings(CustomGUIElement element)
    {
        AudioTools.PlaySound(audioSourceSounds, clickItemSound);
        ShowGUI(settingsGUI, guiShowHideType.fromBottom);
    }

    /// <summary>
    /// A quality chosen in settings only takes effect on texture size here, when the window closes.
    /// </summary>
    void OnSettingsClose(CustomGUIElement element)
    {
        AudioTools.PlaySound(audioSourceSounds, clickItemSound);
        QualitySettings.masterTextureLimit = player.quality;
        HideGUI(settingsGUI, guiShowHideType.fromBottom);
        state = MainMenuState.mainMenu;
    }

    /// <summary>
    /// Each press lowers the limit by one, which means sharper textures. Going below MaxQuality or
    /// 0 wraps back to 2. With MaxQuality 1 the cycle is 2, 1, 2; with MaxQuality 0 it is 2, 1, 0,
    /// 2.
    /// </summary>
    void OnQualityChanged(CustomGUIElement element)
    {
        AudioTools.PlaySound(audioSourceSounds, clickItemSound);
        


        player.SetQuality(player.quality - 1);


        if(player.quality < 0 || player.quality < MaxQuality){
            player.SetQuality(2);
        }

        if(player.quality == 0){
            settingsGUI.GetGUIElementByName("lbl_QualityOn").text = "high";
        }else if(player.quality == 1){
            settingsGUI.GetGUIElementByName("lbl_QualityOn").text = "mid";
        }else if(player.quality == 2){
            settingsGUI.GetGUIElementByName("lbl_QualityOn").text = "low";
        }
    }

    /// <summary>
    /// Opens a confirmation panel. Progress is reset only by OnConfirmResetGamePeogress.
    /// </summary>
    void OnResetGameProgress(CustomGUIElement element)
    {
        AudioTools.PlaySound(audioSourceSounds, clickItemSound);
        ShowGUI(confirmPesetProgressGUI);
    }

    /// <summary>
    /// Hides the confirmation panel, then resets everything and reloads scene 0 through OnFinBack.
    /// </summary>
    void OnConfirmResetGamePeogress(CustomGUIElement element)
    {
        AudioTools.PlaySound(audioSourceSounds, clickItemSound);
        HideGUI(confirmPesetProgressGUI);
        OnFinBack(element);
    }

    void OnConfirmResetGamePeogressNot(CustomGUIElement element)
    {
        AudioTools.PlaySound(audioSourceSounds, clickItemSound);
        HideGUI(confirmPesetProgressGUI);
        
    }

    /// <summary>
    /// The sharpest masterTextureLimit the screen size allows, set in Start. Lower values mean
    /// larger textures.
    /// </summary>
    private int MaxQuality;
    public GoogleAnalyticsV3 analytics;
}
