/*
 * Translates a set of UI Text elements line by line: each language has a text asset whose n-th
 * line becomes the text of Textos[n]. In write mode, Start instead appends the current texts of
 * child Text components to a file, one per line, which gives the line layout such an asset must
 * follow. Otherwise Start finds the Guardado on the GameController-tagged object and, half a
 * second later, applies the language flagged in its progreso. Each language method rewrites the
 * texts, leaves only its own flag set, marks a language as chosen and saves.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class Lenguaje : MonoBehaviour {

	public static Lenguaje lenguaje;
	/// <summary>
	/// Order matters: element n receives line n of the language file, so each asset needs at least
	/// as many lines as this array has elements.
	/// </summary>
	public Text[] Textos;
	/// <summary>
	/// Indexed by language as the methods below use it: 0 ingles, 1 español, 2 arabe, 3 chino, 4
	/// japones, 5 italiano, 6 frances, 7 koreano, 8 portugues, so all nine entries are needed.
	/// </summary>
	public TextAsset[] ArchivosLenguajes;          
	[Header("Usar para escribir contenido de textos en un .Txt")]
	public bool modoEscritura;
	public Guardado GuardadoScript;
	void Start () 
	{
		lenguaje = this;
		if (modoEscritura)
		{
			EscribirTextos();			
		}
		else
		{
			GuardadoScript = GameObject.FindGameObjectWithTag("GameController").GetComponent<Guardado>();
			// The call runs half a second later, so it reads whatever progreso holds at that
			// moment rather than at Start.
			Invoke("CargarIdiomaElejido", 0.5f);
		}
	}

	void EscribirTextos()
	{ 
		// Write mode replaces the inspector array with the children in hierarchy order, so a file
		// written here lines up with Textos only if Textos lists the same elements in the same
		// order.
		Textos = GetComponentsInChildren<Text>();
        string path = "Assets/Scripts/Traduccion/PruebaIdioma.txt";
        // The second argument appends, so each run adds another full set of lines after any
        // already in the file; the relative path resolves against the working directory, which in
        // the editor is the project folder.
        StreamWriter writer = new StreamWriter(path, true);
        for (int i = 0; i < Textos.Length; i++)
        {
            writer.WriteLine(Textos[i].text);
        }
        writer.Close();

    }

	/// <summary>
	/// Only the first flag set, in the order checked here, takes effect: if español and ingles were
	/// both true, Español() clears ingles and saves, so every later check fails. With no flag set
	/// nothing changes and nothing is saved.
	/// </summary>
	void CargarIdiomaElejido()
	{
		if(GuardadoScript.progreso.español)
		{
			Español();
		}
		if(GuardadoScript.progreso.ingles)
		{
			Ingles();
		}		
		if(GuardadoScript.progreso.arabe)
		{
			Arabe();
		}
		if(GuardadoScript.progreso.chino)
		{
			Chino();
		}
		if(GuardadoScript.progreso.japones)
		{
			Japones();
		}
		if(GuardadoScript.progreso.italiano)
		{
			Italiano();
		}
		if(GuardadoScript.progreso.frances)
		{
			Frances();
		}
		if(GuardadoScript.progreso.koreano)
		{
			koreano();
		}
		if(GuardadoScript.progreso.portugues)
		{
			Portugues();
		}
	}

	public void Ingles()
	{
		for (int x = 0; x < Textos.Length; x++)
		{
            // Line x of asset 0 goes to Textos[x]; a file with fewer lines than Textos throws once
            // x passes its last line, and extra lines are ignored.
            string[] wordArr = ArchivosLenguajes[0].text.Split('\n');
            Textos[x].text = wordArr[x];
		}

		// Clearing every other flag keeps at most one language set, which CargarIdiomaElejido
		// relies on; Salvar then writes the choice at once, also when this runs from the delayed
		// load.
		GuardadoScript.progreso.español = false;				
		GuardadoScript.progreso.ingles = true;
		GuardadoScript.progreso.arabe = false;
		GuardadoScript.progreso.chino = false;
		GuardadoScript.progreso.japones = false;
		GuardadoScript.progreso.italiano = false;
		GuardadoScript.progreso.frances = false;
		GuardadoScript.progreso.koreano = false;
		GuardadoScript.progreso.portugues = false;
		GuardadoScript.progreso.idiomaElegido = true;
		GuardadoScript.Salvar ();

	}	

	public void Español()
	{
		for (int x = 0; x < Textos.Length; x++)
		{
            // Same steps as Ingles with asset 1; the other language methods differ only in asset
            // index and which flag is true.
            string[] wordArr = ArchivosLenguajes[1].text.Split('\n');
            Textos[x].text = wordArr[x];
		}

		GuardadoScript.progreso.español = true;				
		GuardadoScript.progreso.ingles = false;
		GuardadoScript.progreso.arabe = false;
		GuardadoScript.progreso.chino = false;
		GuardadoScript.progreso.japones = false;
		GuardadoScript.progreso.italiano = false;
		GuardadoScript.progreso.frances = false;
		GuardadoScript.progreso.koreano = false;
		GuardadoScript.progreso.portugues = false;
		GuardadoScript.progreso.idiomaElegido = true;	
		GuardadoScript.Salvar ();
	}		

	public void Arabe()
	{
		for (int x = 0; x < Textos.Length; x++)
		{
            string[] wordArr = ArchivosLenguajes[2].text.Split('\n');
            Textos[x].text = wordArr[x];
		}

		GuardadoScript.progreso.español = false;				
		GuardadoScript.progreso.ingles = false;
		GuardadoScript.progreso.arabe = true;
		GuardadoScript.progreso.chino = false;
		GuardadoScript.progreso.japones = false;
		GuardadoScript.progreso.italiano = false;
		GuardadoScript.progreso.frances = false;
		GuardadoScript.progreso.koreano = false;
		GuardadoScript.progreso.portugues = false;
		GuardadoScript.progreso.idiomaElegido = true;	
		GuardadoScript.Salvar ();
	}		

	public void Chino()
	{
		for (int x = 0; x < Textos.Length; x++)
		{
            string[] wordArr = ArchivosLenguajes[3].text.Split('\n');
            Textos[x].text = wordArr[x];
		}

		GuardadoScript.progreso.español = false;				
		GuardadoScript.progreso.ingles = false;
		GuardadoScript.progreso.arabe = false;
		GuardadoScript.progreso.chino = true;
		GuardadoScript.progreso.japones = false;
		GuardadoScript.progreso.italiano = false;
		GuardadoScript.progreso.frances = false;
		GuardadoScript.progreso.koreano = false;
		GuardadoScript.progreso.portugues = false;
		GuardadoScript.progreso.idiomaElegido = true;	
		GuardadoScript.Salvar ();
	}		

	public void Japones()
	{
		for (int x = 0; x < Textos.Length; x++)
		{
            string[] wordArr = ArchivosLenguajes[4].text.Split('\n');
            Textos[x].text = wordArr[x];
		}

		GuardadoScript.progreso.español = false;				
		GuardadoScript.progreso.ingles = false;
		GuardadoScript.progreso.arabe = false;
		GuardadoScript.progreso.chino = false;
		GuardadoScript.progreso.japones = true;
		GuardadoScript.progreso.italiano = false;
		GuardadoScript.progreso.frances = false;
		GuardadoScript.progreso.koreano = false;
		GuardadoScript.progreso.portugues = false;
		GuardadoScript.progreso.idiomaElegido = true;	
		GuardadoScript.Salvar ();
	}		

	public void Italiano()
	{
		for (int x = 0; x < Textos.Length; x++)
		{
            string[] wordArr = ArchivosLenguajes[5].text.Split('\n');
            Textos[x].text = wordArr[x];
		}

		GuardadoScript.progreso.español = false;				
		GuardadoScript.progreso.ingles = false;
		GuardadoScript.progreso.arabe = false;
		GuardadoScript.progreso.chino = false;
		GuardadoScript.progreso.japones = false;
		GuardadoScript.progreso.italiano = true;
		GuardadoScript.progreso.frances = false;
		GuardadoScript.progreso.koreano = false;
		GuardadoScript.progreso.portugues = false;
		GuardadoScript.progreso.idiomaElegido = true;	
		GuardadoScript.Salvar ();
	}		

	public void Frances()
	{
		for (int x = 0; x < Textos.Length; x++)
		{
            string[] wordArr = ArchivosLenguajes[6].text.Split('\n');
            Textos[x].text = wordArr[x];
		}

		GuardadoScript.progreso.español = false;				
		GuardadoScript.progreso.ingles = false;
		GuardadoScript.progreso.arabe = false;
		GuardadoScript.progreso.chino = false;
		GuardadoScript.progreso.japones = false;
		GuardadoScript.progreso.italiano = false;
		GuardadoScript.progreso.frances = true;
		GuardadoScript.progreso.koreano = false;
		GuardadoScript.progreso.portugues = false;
		GuardadoScript.progreso.idiomaElegido = true;	
		GuardadoScript.Salvar ();
	}	

	public void koreano()
	{
		for (int x = 0; x < Textos.Length; x++)
		{
            string[] wordArr = ArchivosLenguajes[7].text.Split('\n');
            Textos[x].text = wordArr[x];
		}

		GuardadoScript.progreso.español = false;				
		GuardadoScript.progreso.ingles = false;
		GuardadoScript.progreso.arabe = false;
		GuardadoScript.progreso.chino = false;
		GuardadoScript.progreso.japones = false;
		GuardadoScript.progreso.italiano = false;
		GuardadoScript.progreso.frances = false;
		GuardadoScript.progreso.koreano = true;
		GuardadoScript.progreso.portugues = false;
		GuardadoScript.progreso.idiomaElegido = true;	
		GuardadoScript.Salvar ();
	}	

	public void Portugues()
	{
		for (int x = 0; x < Textos.Length; x++)
		{
            string[] wordArr = ArchivosLenguajes[8].text.Split('\n');
            Textos[x].text = wordArr[x];
		}

		GuardadoScript.progreso.español = false;				
		GuardadoScript.progreso.ingles = false;
		GuardadoScript.progreso.arabe = false;
		GuardadoScript.progreso.chino = false;
		GuardadoScript.progreso.japones = false;
		GuardadoScript.progreso.italiano = false;
		GuardadoScript.progreso.frances = false;
		GuardadoScript.progreso.koreano = false;
		GuardadoScript.progreso.portugues = true;
		GuardadoScript.progreso.idiomaElegido = true;	
		GuardadoScript.Salvar ();
	}	
	
}
