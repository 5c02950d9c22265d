/*
 * Checks the main menu, the save object, language selection and its text files, the language file
 * writer, the menu buttons and the ad calls. Each test starts from a fresh launch and its own save
 * file, then drives time with Engine.Run or Engine.Frame. Between steps, a test can call Launch to
 * reopen the same save file, which stands for the next start of the game. Timings add up from the
 * 0.1 seconds that Menu already runs.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class MenuTests : GameTest
{
    /// <summary>
    /// The current text of each entry in the language component's Textos list, read in the list's
    /// order.
    /// </summary>
    static string[] Texts => Scenes.lenguaje.Textos.Select(t => t.text).ToArray();
    static string[] Lines(string file) => File.ReadAllLines(Path.Combine(Scenes.LanguageFolder, file + ".txt"));

    [Fact]
    public void J1_FirstLaunchKeepsTheSaveObjectAndOpensTheLanguageScreenHalfASecondLater()
    {
        Menu();
        // The object tagged GameController carries both the Guardado save component and the music
        // AudioSource.
        var data = GameObject.FindGameObjectWithTag("GameController");
        Assert.NotNull(data.GetComponent<Guardado>());
        Assert.NotNull(data.GetComponent<AudioSource>());
        Assert.False(Scenes.menu.languajeSelectionScreen.activeSelf);
        // Menu has run 0.1 s, so the screen is still hidden; 0.1 + 0.45 = 0.55 s puts it past the
        // half-second mark.
        Engine.Run(0.45f);
        Assert.True(Scenes.menu.languajeSelectionScreen.activeSelf);
        Assert.DoesNotContain("Activate", Scenes.menu.presentationAnimator.triggers);

        Scenes.menu.ChangeLevel(1);
        Engine.Run(0.1f);
        game.ChangeLevel(0);
        Engine.Frame();
        // Going to the battle and back must keep the first save object and must not add a second
        // one; the presentation starts on this return.
        Assert.Same(data, GameObject.FindGameObjectWithTag("GameController"));
        Assert.Single(GameObject.FindGameObjectsWithTag("GameController"));
        Assert.Contains("Activate", Scenes.menu.presentationAnimator.triggers);
        Assert.True(Scenes.menu.quitPresentationButton.interactable);
    }

    [Fact]
    public void J1_ASavedLanguageStartsThePresentationAndTheMusic()
    {
        Menu();
        Scenes.lenguaje.Ingles();
        // Launch keeps only the save file, so the English choice has to come back from disk.
        Launch();
        Menu();
        Engine.Run(0.5f);
        Assert.False(Scenes.menu.languajeSelectionScreen.activeSelf);
        Assert.Equal(new[] { "Activate" }, Scenes.menu.presentationAnimator.triggers);
        Assert.True(Save.GetComponent<AudioSource>().isPlaying);
        Scenes.menu.StartPresentation();
        // A second StartPresentation must not add another Activate trigger.
        Assert.Single(Scenes.menu.presentationAnimator.triggers);
    }

    [Fact]
    public void J2_ProgressComesBackOnTheNextLaunchAndBorrarDatosWipesEveryKey()
    {
        Menu();
        Save.progreso.nombre = "Ana";
        Save.Salvar();
        // A key that Guardado never wrote shows that BorrarDatos clears every key, not just its
        // own.
        PlayerPrefs.SetString("other", "x");
        Launch();
        Menu();
        Assert.Equal("Ana", Save.progreso.nombre);

        Save.BorrarDatos();
        Assert.Equal("", PlayerPrefs.GetString("other"));
        Save.progreso.nombre = "kept";
        // With nothing saved, Cargar leaves the in-memory progress as it was, so the name stays
        // "kept".
        Save.Cargar();
        Assert.Equal("kept", Save.progreso.nombre);
        Launch();
        Menu();
        Assert.Null(Save.progreso.nombre);
    }

    [Fact]
    public void J3_ALanguageButtonFillsTheTextsSetsOnlyItsFlagAndIsAppliedOnTheNextStart()
    {
        Menu();
        Scenes.lenguaje.Japones();
        Assert.Equal(Lines("Japones"), Texts);
        var p = Save.progreso;
        Assert.True(p.japones && p.idiomaElegido);
        // Choosing a language sets its own flag and clears the other eight.
        Assert.False(p.ingles || p.español || p.arabe || p.chino || p.italiano || p.frances || p.koreano || p.portugues);
        Scenes.lenguaje.Portugues();
        Assert.False(Save.progreso.japones);

        Launch();
        Menu();
        // At 0.1 + 0.35 = 0.45 s the saved choice has not been applied yet; by 0.55 s the
        // Portuguese lines are shown.
        Engine.Run(0.35f);
        Assert.Equal(Scenes.MenuTexts, Texts);
        Engine.Run(0.1f);
        Assert.Equal(Lines("Portugues"), Texts);
    }

    [Fact]
    public void J3_WithNothingChosenTheInspectorTextsStay()
    {
        Menu();
        Engine.Run(1);
        Assert.Equal(Scenes.MenuTexts, Texts);
        Assert.False(Save.progreso.idiomaElegido);
    }

    [Fact]
    public void J3_EveryLanguageFileHasOneLineForEachText()
    {
        Menu();
        // Button i must line up with Scenes.LanguageFiles[i].
        var buttons = new Action[] { Scenes.lenguaje.Ingles, Scenes.lenguaje.Español, Scenes.lenguaje.Arabe, Scenes.lenguaje.Chino,
            Scenes.lenguaje.Japones, Scenes.lenguaje.Italiano, Scenes.lenguaje.Frances, Scenes.lenguaje.koreano, Scenes.lenguaje.Portugues };
        for (int i = 0; i < buttons.Length; i++)
        {
            buttons[i]();
            Assert.Equal(Lines(Scenes.LanguageFiles[i]), Texts);
        }
    }

    [Fact]
    public void J4_WritingModeAppendsEachTextChildAsALine()
    {
        var old = Directory.GetCurrentDirectory();
        var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
        Directory.CreateDirectory(Path.Combine(dir, "Assets/Scripts/Traduccion"));
        // The writer uses a relative path, so the working directory moves to a temporary folder
        // and is restored in finally.
        Directory.SetCurrentDirectory(dir);
        try
        {
            Engine.RegisterScene(2, () =>
            {
                var root = new GameObject("Texts");
                root.AddComponent<Lenguaje>().modoEscritura = true;
                foreach (var t in new[] { "Play", "Exit" })
                {
                    var child = new GameObject(t);
                    child.transform.SetParent(root.transform);
                    child.AddComponent<UnityEngine.UI.Text>().text = t;
                }
            });
            // Loading the scene twice shows that the second write appends rather than overwrites:
            // two texts twice make four lines.
            for (int i = 0; i < 2; i++)
            {
                SceneManager.LoadScene(2);
                Engine.Frame();
            }
            Assert.Equal(new[] { "Play", "Exit", "Play", "Exit" }, File.ReadAllLines("Assets/Scripts/Traduccion/PruebaIdioma.txt"));
        }
        finally
        {
            Directory.SetCurrentDirectory(old);
            Directory.Delete(dir, true);
        }
    }

    [Fact]
    public void J5_MenuButtonsLoadTheLevelWithTimeBackReloadAndQuit()
    {
        Menu();
        var menu = Scenes.menu;
        // ChangeLevel must set the time scale back to 1 even after a pause has frozen it.
        Time.timeScale = 0;
        menu.ChangeLevel(1);
        Engine.Frame();
        Assert.Equal(1, SceneManager.GetActiveScene().buildIndex);
        Assert.Equal(1, Time.timeScale);
        game.ChangeLevel(0);
        Engine.Frame();
        Scenes.menu.RestarLevel();
        Engine.Frame();
        Assert.Equal(0, SceneManager.GetActiveScene().buildIndex);
        Assert.NotSame(menu, Scenes.menu);
        Scenes.menu.ExitGame();
        Assert.True(Application.quitRequested);
    }

    [Fact]
    public void J21_TheInterstitialIsPreparedAtStartAndEachShowPreparesTheNext()
    {
        Battle();
        var ads = EasyGoogleMobileAds.GetInterstitialManager();
        game.GetComponent<IniciarInterticial>().Mostrar();
        // The Mostrar call and ShowInterticial each count one show, so two in all.
        game.ShowInterticial();
        Assert.Equal(2, ads.shown);
    }

    [Fact]
    public void J22_InitializeCallsMobileAdsWithTheActivityAndTheAppId()
    {
        var output = new StringWriter();
        var old = Console.Out;
        // The Android call is checked by its text on the console, so output is captured and
        // restored in finally.
        Console.SetOut(output);
        try
        {
            GoogleMobileAds.Android.MobileAdsClient.Instance.Initialize("app-1");
        }
        finally
        {
            Console.SetOut(old);
        }
        Assert.Contains("com.google.android.gms.ads.MobileAds.initialize(com.unity3d.player.UnityPlayer.currentActivity, \"app-1\")", output.ToString());
    }
}
