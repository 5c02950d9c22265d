/*
 * Keeps the player's saved choices (story seen, name, language flags) in one serializable object
 * and moves it to and from PlayerPrefs as a single JSON string under one key.
 */
using UnityEngine;

public class Guardado : MonoBehaviour {

	[System.Serializable]
	public class SalvarDatos
	{
		public bool historiaVista;

		public bool nombreGuardado;
		public string nombre;

		public bool idiomaElegido;

		public bool ingles;			
		public bool español;		
		public bool arabe;			
		public bool chino;		
		public bool japones;		
		public bool italiano;
		public bool frances;
		public bool koreano;
		public bool portugues;
	}

	public SalvarDatos progreso;



	void Start () {
		
	}

	public void Salvar()
	{
		string jsonStoring = JsonUtility.ToJson(progreso);
		PlayerPrefs.SetString ("DatosHexagon", jsonStoring);
	}

	public void Cargar()
	{
		string jsonStoring = PlayerPrefs.GetString ("DatosHexagon");
		// With nothing stored, progreso keeps its inspector values.
		if (!string.IsNullOrEmpty (jsonStoring)) {
			progreso = JsonUtility.FromJson<SalvarDatos> (jsonStoring);
		}
	}


	public void BorrarDatos()
	{
		// Clears every PlayerPrefs key, while progreso in memory keeps its values.
		PlayerPrefs.DeleteAll ();
	}


}
