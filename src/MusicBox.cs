/*
 * Builds a grid music toy: Start scatters note objects over a gameWidth by gameHeight grid at
 * origin and spawns visitors, and Update steps every visitor once per beat. Start first sorts clip
 * indices into tonics (index mod 7 is 0) and fifths (mod 7 is 4), which RandomNote then uses to
 * weight its picks. Awake keeps one static instance and destroys any duplicate.
 */
using System.Collections.Generic;
using UnityEngine;

public class MusicBox : MonoBehaviour {
	public float fillAmount = 0.5f;
	public int initialVisitors = 4;
	public AudioClip[] notes;

	public Vector2 gridSize = new Vector2(1f, 1f);

	public int bpm = 60;

	public int gameWidth;
	public int gameHeight;
	public Vector2 origin;
	public List<Note> noteObjects = new List<Note>();

	public Visitor visitorPrefab;

	public Note notePrefab;

	private readonly List<int> tonics = new List<int>();
	private readonly List<int> fifths = new List<int>();

	public static MusicBox instance;

	void Start() {
		for (int i = 0; i < notes.Length; i++)
		{
			if (i % 7 == 0)
			{
				tonics.Add(i);
			}else if (i % 7 == 4)
			{
				fifths.Add(i);
			}
		}

		// With a 10 by 8 grid and fillAmount 0.5 this runs 40 times, but repeated cells reuse
		// their note, so there may be fewer notes.
		for (int i = 0; i < (gameWidth * gameHeight) * fillAmount; i++)
		{
			RandomNote();
		}

		for (int i = 0; i < initialVisitors; i++)
		{
			AddVisitor();
		}
	}

	private void Awake()
	{
		if (instance == null) instance = this;
		else
		{
			Destroy(gameObject);
		}
	}

	private List<Visitor> visitors = new List<Visitor>();
	public void AddVisitor() {
		int x = Random.Range(0, gameWidth);
		int y = Random.Range(0, gameHeight);
		// The angle is a multiple of 90 degrees; the int casts truncate near-zero sines and
		// cosines to 0, giving a unit step such as (1,0) or (0,-1).
		float angle = Random.Range(0, 4) * Mathf.PI / 2f;
		var visitor = Instantiate(visitorPrefab, transform);
		visitor.transform.position = new Vector2(origin.x+x, origin.y+y);
		visitor.vx = (int)Mathf.Cos(angle);
		visitor.vy =(int) Mathf.Sin(angle);
		visitors.Add(visitor);
	}

	private float passedTime;

	private void Update()
	{
		passedTime += Time.unscaledDeltaTime;
		if (passedTime > 60f / bpm)
		{
			// Subtracting the interval instead of zeroing keeps the leftover time, so beats don't
			// drift; at 120 bpm a beat comes every 0.5 seconds.
			passedTime -= 60f / bpm;
			foreach (var visitor in visitors) {
				visitor.Move();
			}
		}
	}

	public void RemoveVisitor() {
		if (visitors.Count == 0)
			return;
		var toRemove = visitors[Random.Range(0, visitors.Count)];
		visitors.Remove(toRemove);
		Destroy(toRemove.gameObject);
	}

	public void RandomNote() {
		int x = Random.Range(0, gameWidth);
		int y = Random.Range(0, gameHeight);

		Vector2 here = new Vector2(origin.x + x, origin.y + y);
		// A zero-direction ray finds colliders at that point; note ends up as the Note of the last
		// hit.
		RaycastHit2D[] hits = Physics2D.RaycastAll(here, Vector2.zero);

		Note note = null;
		foreach (var hit in hits) {
			note = hit.transform.GetComponent<Note>();
		}
		if (note == null) {
			note = Instantiate(notePrefab, transform);
			note.transform.position = here;
			noteObjects.Add(note);
		}

		float noteSelector = Random.value;

		// Weights are 25% tonic, 10% fifth and 65% any clip.
		if (noteSelector < 0.25f)
		{
			note.note = notes[tonics[Random.Range(0, tonics.Count)]];
		}
		else if (noteSelector < 0.35f)
		{

			note.note = notes[fifths[Random.Range(0, fifths.Count)]];
		}
		else
		{
			note.note = notes[Random.Range(0, notes.Length)];
		}
	}

	public void RemoveNote() {
		if (noteObjects.Count == 0)
			return;
		var toRemove = noteObjects[Random.Range(0, noteObjects.Count)];
		noteObjects.Remove(toRemove);
		Destroy(toRemove.gameObject);
	}

	private void OnDestroy()
	{
		if (instance == this) instance = null;
	}
}
