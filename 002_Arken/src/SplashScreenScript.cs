/*
 * Plays an intro video, fades a black overlay out and back in, then loads the PreScene scene.
 * Start launches FadeOut, which waits for the video to end and sets fadeOut. Update then lowers
 * the overlay alpha, and at zero it starts LoadNextScene. That coroutine sets fadeToNextScene
 * after four seconds so Update raises alpha back to one, and it loads the scene 1.5 seconds later.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using UnityEngine.SceneManagement;

public class SplashScreenScript : MonoBehaviour
{
	public Image blackBGImage;
	public VideoPlayer vid;

	bool fadeOut;
	bool fadeToNextScene;
	bool skip;

	void Start ()
	{
		// Audio track 0 plays at 30% of the saved UI volume, for example 0.3 at the default of 1.
		vid.SetDirectAudioVolume (0, 0.3f * ConfigFileManager.GetVariable ("UIVolume", 1f));
		fadeOut = false;
		fadeToNextScene = false;
		skip = false;
		vid.Play ();
		StartCoroutine (FadeOut ());
	}

	IEnumerator FadeOut ()
	{
		yield return new WaitForSeconds (0.5f);
		while (vid.isPlaying) {
			yield return null;
		}

		vid.gameObject.SetActive (false);
		yield return new WaitForSeconds (1f);
		fadeOut = true;
	}

	IEnumerator LoadNextScene ()
	{
		yield return new WaitForSeconds (4f);
		fadeToNextScene = true;
		yield return new WaitForSeconds (1.5f);
		SceneManager.LoadScene ("PreScene");
	}

	void Update ()
	{
		if (fadeOut) {
			//Fade the black BG image out
			blackBGImage.color = new Color (0f, 0f, 0f, blackBGImage.color.a - 1f * Time.deltaTime);				
			//Wait a bit, then go to main scene
			if (blackBGImage.color.a <= 0f) {					
				fadeOut = false;
				StartCoroutine (LoadNextScene ());						
			}
		} else if (fadeToNextScene) {				
			//Fade the black BG image to black
			blackBGImage.color = new Color (0f, 0f, 0f, Mathf.Clamp (blackBGImage.color.a + 1f * Time.deltaTime, 0f, 1f));
		}			

		// A skip during the video goes straight to the overlay fade-out; a skip at any later point
		// stops the pending coroutines and loads PreScene at once.
		if (Input.GetKeyDown (KeyCode.Space) || Input.GetKeyDown(KeyCode.Escape) || Input.GetMouseButtonDown(0)) 
		{
			if (vid.isPlaying) 
			{
				StopAllCoroutines ();
				vid.Stop ();
				vid.gameObject.SetActive (false);
				fadeOut = true;
			} 
			else 
			{
				StopAllCoroutines();
				SceneManager.LoadScene("PreScene");
			}
		}
	}
}
