/*
 * Runs a round-based defence game as a scene-wide singleton. It alternates between two states. In
 * the stay state, allied formations spawn, drag indicators show, and traps or reinforcements can
 * be bought with credits. In the combat state, enemy formations spawn on a timer at rotating
 * points until the round's quota is met. ComprobateRound ends a round once both the live-formation
 * count and the spawned counter reach zero; RoundFinish then either schedules the end menu after
 * the last round or returns to the stay state. Music cross-fades between the states in 0.05 volume
 * steps. Start must run before other scripts read gameController or stayState.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;

public class GameController : MonoBehaviour
{
    /// <summary>
    /// Set in Start, so it stays null until this object's Start has run.
    /// </summary>
    public static GameController gameController;

    [Header("Enemy Settings")]
    public float generationSpeed;
    public int[] maxGenerationEnemies;
    public int[] maxGenerationAllied;
    private int roundNumber;
    public int enemyFormationsGenerated;
    private int enemyFormationsSpawned;
    public Transform[] generationPosEnemies;
    /// <summary>
    /// Index of the next enemy spawn point; it wraps back to the first point after the last one.
    /// </summary>
    private int numberPos;
    public GameObject[] enemiesFormationsPrefab;
    

    [Header("Allied Settings")]
    public Transform[] generationPosAllied;
    /// <summary>
    /// Working copy of the allied spawn points; each allied spawn removes its point, so no two
    /// allied formations share a point within one stay phase.
    /// </summary>
    public List<Transform> generationPosAlliedList;
    public GameObject[] alliedPrefab;
    public int alliedFormationsGenerated;

    [Header("UI Settings and Score")]
    public int credits;
    public Text creditsText;
    public GameObject stayMenu;
    public GameObject endGameMenu;
    public GameObject lostGameMenu;
    private Player playerScript;
    public Slider playerHealth;

    [Header("Traps and Reinforcements")]
    public TrapInfo[] traps;
    public ReinforcementInfo[] reinforcements;
    public Transform playerPos;

    [Header("States Info")]
    public bool stayState;
    public bool endGameState;

    [Header("Round Info")]
    public Text roundText;
    private GameObject[] barricadesIndicators;
    private GameObject[] trapsIndicators;
    private GameObject[] dragIndicator;

    [Header("Music in States")]
    public float changeMusicSpeed;
    public AudioSource combatMusic;
    private AudioSource stayMusic;

    [System.Serializable]
    public class TrapInfo
    {
        public string nameTrap;
        public int cost;
        public GameObject prefab;
    }

    [System.Serializable]
    public class ReinforcementInfo
    {
        public string nameReinforcement;
        public int cost;
        public GameObject prefab;
    }

    // Start is called before the first frame update
    void Start()
    {
        // Resets time, so a scene reloaded while paused, for example through RestarLevel, runs
        // again.
        Time.timeScale = 1;
        combatMusic = GetComponent<AudioSource>();
        // Stay music is taken from the object tagged GameController, while combat music uses this
        // object's own AudioSource.
        stayMusic = GameObject.FindGameObjectWithTag("GameController").GetComponent<AudioSource>();
        gameController = this;
        stayState = true;
        playerPos = GameObject.FindGameObjectWithTag("Player").transform;
        playerScript = playerPos.GetComponent<Player>();
        Invoke("RefreshScrore", 0.6f);
        RefreshHealth();
        // The coroutine waits one second before its first spawn, so the loop below fills the point
        // list in time.
        StartCoroutine("GeneratingAlliedFormation");
        for (int i = 0; i < generationPosAllied.Length; i++)
        {
            generationPosAlliedList.Add(generationPosAllied[i]);
        }
        roundText.text = "0 / " + maxGenerationEnemies.Length;
    }

    public void StartRound()
    {
        stayState = false;
        stayMenu.SetActive(false);
        StartCoroutine("GeneratingEnemyFormation");
        StartCoroutine("ChangeMusic");
        combatMusic.Play();
        // Shows the round number counting from one: the first round of three reads "1 / 3".
        roundText.text = string.Empty + (roundNumber + 1) + " / " + maxGenerationEnemies.Length;
        DissableAllDragIndicator();
    }


    /// <summary>
    /// Each call waits changeMusicSpeed, moves 0.05 volume from one source to the other, and
    /// restarts itself while the fading source is still above zero. A full fade from 1 therefore
    /// takes about 20 waits.
    /// </summary>
    IEnumerator ChangeMusic()
    {
        if (!stayMusic)
        {
            stayMusic = GameObject.FindGameObjectWithTag("GameController").GetComponent<AudioSource>();
        }
        yield return new WaitForSeconds(changeMusicSpeed);
        if (!stayState && stayMusic.volume != 0)
        {
            stayMusic.volume -= 0.05f;
            combatMusic.volume += 0.05f;
            StartCoroutine("ChangeMusic");
        }
        else if (stayMusic.volume == 0)
        {
            stayMusic.Stop();
        }
        if (stayState && combatMusic.volume != 0)
        {
            if (!stayMusic.isPlaying)
            {
                stayMusic.Play();
            }
            
            stayMusic.volume += 0.05f;
            combatMusic.volume -= 0.05f;
            StartCoroutine("ChangeMusic");
            print(1);
        }
        else if (combatMusic.volume == 0)
        {
            combatMusic.Stop();
        }
    }

    IEnumerator GeneratingEnemyFormation()
    {
        yield return new WaitForSeconds(generationSpeed);
        // A round's spawning ends once its quota of formations has spawned. The quota is counted
        // apart from enemyFormationsGenerated, which killed formations lower and ComprobateRound
        // waits to see at zero.
        if (enemyFormationsSpawned >= maxGenerationEnemies[roundNumber])
        {
            enemyFormationsSpawned = 0;
            roundNumber++;
            // Reaching the array length means the last round's quota has spawned, so RoundFinish
            // will end the game rather than reopen the stay menu.
            if (roundNumber == maxGenerationEnemies.Length)
            {
                endGameState = true;
            }
            // Formations killed before the quota was met could not end the round.
            ComprobateRound();
        }
        else
        {
            GenerateEnemyFormation();
            StartCoroutine("GeneratingEnemyFormation");
        }
    }
    void GenerateEnemyFormation()
    {
        enemyFormationsGenerated++;
        enemyFormationsSpawned++;
        // The wrap is checked before spawning; with 3 points, successive spawns use 0, 1, 2, 0 and
        // so on.
        if (numberPos == generationPosEnemies.Length)
        {
            numberPos = 0;
        }
        int randomFormation = Random.Range(0, enemiesFormationsPrefab.Length);
        Instantiate(enemiesFormationsPrefab[randomFormation], generationPosEnemies[numberPos].position, generationPosEnemies[numberPos].rotation);
        numberPos++;
    }

    IEnumerator GeneratingAlliedFormation()
    {
        yield return new WaitForSeconds(1f);
        // Spawns one allied formation per second until this round's allied quota is reached.
        if (alliedFormationsGenerated < maxGenerationAllied[roundNumber])
        {
            GenerateAlliedFormation();
            StartCoroutine("GeneratingAlliedFormation");
        }
    }

    void GenerateAlliedFormation()
    {
        alliedFormationsGenerated++;
        int randomFormation = Random.Range(0, alliedPrefab.Length);
        int randomPos = Random.Range(0, generationPosAlliedList.Count);
        Instantiate(alliedPrefab[randomFormation], generationPosAlliedList[randomPos].position, generationPosAlliedList[randomPos].rotation);
        // Removes the used point, so the next random pick only sees points not yet used this
        // phase.
        generationPosAlliedList.Remove(generationPosAlliedList[randomPos]);
    }

    public void ComprobateRound()
    {
        
        // Reaching zero once the round's quota has spawned means every enemy formation is gone.
        if (enemyFormationsGenerated <= 0 && enemyFormationsSpawned == 0)
        {
            RoundFinish();
        }
    }

    void RoundFinish()
    {
        if (endGameState)
        {
            // After the last round only the end menu follows, 3 seconds later; the stay state is
            // not restored.
            Invoke("EndGame", 3);
            return;
        }
        stayMenu.SetActive(true);
        stayState = true;
        // The allied counter and spawn points are reset so the next stay phase can spawn its full
        // allied quota.
        alliedFormationsGenerated = 0;
        generationPosAlliedList.Clear();
        for (int i = 0; i < generationPosAllied.Length; i++)
        {
            generationPosAlliedList.Add(generationPosAllied[i]);
        }
        StartCoroutine("GeneratingAlliedFormation");
        stayMusic.Play();
        StartCoroutine("ChangeMusic");
        ActivateAllDragIndicator();
        // The interstitial is shown 3 seconds later through the IniciarInterticial component on
        // this object.
        Invoke("ShowInterticial", 3f);
    }

    public void ShowInterticial()
    {
        gameObject.GetComponent<IniciarInterticial>().Mostrar();
    }

    public void PlayerDead()
    {
        // The lost menu appears after 3 seconds and the interstitial 3 seconds after that.
        Invoke("LostGame", 3);
    }

    void LostGame()
    {
        Invoke("ShowInterticial", 3f);
        lostGameMenu.SetActive(true);
    }
    void EndGame()
    {
        ShowInterticial();
        endGameMenu.SetActive(true);
    }

    public void IncreaseScore(int value)
    {
        credits += value;
        RefreshScrore();
    }

    public void DecreaseScore(int value)
    {
        credits -= value;
        RefreshScrore();
    }

    public void RefreshScrore()
    {
        creditsText.text = string.Empty + credits;
    }
    public void RefreshHealth()
    {
        playerHealth.maxValue = playerScript.maxHealth;
        playerHealth.value = playerScript.health;
    }

    public void PurchaseTrap(int ID)
    {
        // The purchase needs credits at least equal to the cost, so 50 credits buy a 50-cost trap
        // and leave 0. The trap spawns at the player's position, and ID must be a valid index into
        // traps.
        if (traps[ID].cost <= credits)
        {
            DecreaseScore(traps[ID].cost);
            Instantiate(traps[ID].prefab, playerPos.position, Quaternion.identity);
        }
    }

    public void PurchaseReinforcement(int ID)
    {
        // Same rule as traps: bought only if affordable, spawned at the player's position with no
        // rotation.
        if (reinforcements[ID].cost <= credits)
        {
            DecreaseScore(reinforcements[ID].cost);
            Instantiate(reinforcements[ID].prefab, playerPos.position, Quaternion.identity);
        }
    }

    public void Pause()
    {
        // Invoke delays and WaitForSeconds run on scaled time, so spawning and music fades also
        // halt while paused.
        Time.timeScale = 0;
    }

    public void NoPause()
    {
        Time.timeScale = 1;
    }

    public void ChangeLevel(int level)
    {
        
        // Restores stay music and normal time before the new scene loads.
        stayMusic.volume = 0.5f;
        stayMusic.Play();
        Time.timeScale = 1;
        SceneManager.LoadScene(level);
    }
    public void RestarLevel()
    {
        stayMusic.volume = 0.5f;
        stayMusic.Play();
        // Time scale is not set here, but the reloaded scene's Start resets it to 1.
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
    }

    public void ExitGame()
    {
        Application.Quit();
    }

    public void DissableAllDragIndicator()
    {
        // Tagged objects are looked up afresh on each call, so barricades and traps placed since
        // the last call are included. HandDrag objects are toggled directly, while barricades and
        // traps hide their own indicators.
        barricadesIndicators = GameObject.FindGameObjectsWithTag("Barricade");trapsIndicators = GameObject.FindGameObjectsWithTag("Trap");dragIndicator = GameObject.FindGameObjectsWithTag("HandDrag");
        for(int i = 0; i< barricadesIndicators.Length; i++)
        {
            barricadesIndicators[i].GetComponent<Barricade>().DissableDragIndicator();
        }
        for (int i = 0; i < trapsIndicators.Length; i++)
        {
            trapsIndicators[i].GetComponent<Trap>().DissableDragIndicator();
        }
        for (int i = 0; i < dragIndicator.Length; i++)
        {
           dragIndicator[i].SetActive(false);
        }
    }
    public void ActivateAllDragIndicator()
    {
        // Mirrors DissableAllDragIndicator, showing every indicator again at the start of a stay
        // phase.
        barricadesIndicators = GameObject.FindGameObjectsWithTag("Barricade");trapsIndicators = GameObject.FindGameObjectsWithTag("Trap");dragIndicator = GameObject.FindGameObjectsWithTag("HandDrag");
        for (int i = 0; i < barricadesIndicators.Length; i++)
        {
            barricadesIndicators[i].GetComponent<Barricade>().ActivateDragIndicator();
        }
        for (int i = 0; i < trapsIndicators.Length; i++)
        {
            trapsIndicators[i].GetComponent<Trap>().ActivateDragIndicator();
        }
        for (int i = 0; i < dragIndicator.Length; i++)
        {
            dragIndicator[i].SetActive(true);
        }
    }

    
}
