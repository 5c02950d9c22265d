/*
 * Runs the main menu: it makes sure one persistent save object exists, starts the presentation
 * once, and switches or reloads scenes.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
   
using UnityEngine.UI;

public class MainMenu : MonoBehaviour
{
    public GameObject dataObj;
    private GameObject instatiatedDataObj;

    [Header("Presentation Variables")]
    public GameObject languajeSelectionScreen;
    public Animator presentationAnimator;
    public Button quitPresentationButton;

    /// <summary>
    /// On first entry the save prefab is created, loaded and kept across scenes, and the language
    /// check waits 0.5 s. Later entries find the existing object tagged GameController and go
    /// straight to the presentation.
    /// </summary>
    public void Awake()
    {
        //Initialitzie Object for saves
        if (!GameObject.FindGameObjectWithTag("GameController"))
        {
            instatiatedDataObj = Instantiate(dataObj);
            instatiatedDataObj.GetComponent<Guardado>().Cargar();

            Invoke("ComprobateLanguajeSelection",0.5f);

            DontDestroyOnLoad(instatiatedDataObj);
        }
        else
        {
            instatiatedDataObj = GameObject.FindGameObjectWithTag("GameController");

            presentationAnimator.SetTrigger("Activate");
            quitPresentationButton.interactable = true;

            StartPresentation();
        }
    }

    void ComprobateLanguajeSelection()
    {
        if (instatiatedDataObj.GetComponent<Guardado>().progreso.idiomaElegido)
        {
            StartPresentation();
        }
        else
        {
            languajeSelectionScreen.SetActive(true);
        }
    }

    public void StartPresentation()
    {
        // The persistent object's music acts as the started flag, so returning to the menu doesn't
        // replay the intro while the music is playing.
        if (!instatiatedDataObj.GetComponent<AudioSource>().isPlaying)
        {
            presentationAnimator.SetTrigger("Activate");
            instatiatedDataObj.GetComponent<AudioSource>().Play();
        }
    }

    public void ChangeLevel(int level)
    {
        // Resets timeScale so a level loaded from a paused state doesn't start frozen.
        Time.timeScale = 1;
        SceneManager.LoadScene(level);
    }

    public void RestarLevel()
    {
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
    }

    public void ExitGame()
    {
        Application.Quit();
    }
}
