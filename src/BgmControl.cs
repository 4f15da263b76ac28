/*
 * Plays looping background music from the clips under Sound/Bgm/ in Resources, through one
 * instance that Inst creates and initializes on first use. The on/off choice is saved in
 * PlayerPrefs, and PlayBgm will not start a track while music is off.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class BgmControl : MonoBehaviour {
	private string defualtPath = "Sound/Bgm/";
	private Dictionary<string, AudioClip> audioClips = new Dictionary<string, AudioClip>();
	private string playFileName = string.Empty;

	private AudioSource	audioSource;

	private bool isOn;
	private bool isInit;

	private static BgmControl inst = null;
	private static System.Object lockObj = new System.Object();

	private void InitData(){
		if(isInit == false) {
			isInit = true;
			
			// A stored 0, which includes the default when the key is missing, means music is on.
			// OnOff writes 0 for on and 1 for off.
			isOn=(PlayerPrefs.GetInt("BgmControl")==0?true:false);
			
			audioSource = gameObject.AddComponent<AudioSource>();
			audioSource.loop = true;
			
			
			UnityEngine.Object[] objs = Resources.LoadAll(defualtPath);
			for( int i=0;i<objs.Length;i++){
				AudioClip temp =  objs[i] as AudioClip;
				audioClips.Add(temp.name, temp);
			}
		}
	}

	private void PlayBgm(string fileName){
		if(audioClips.ContainsKey(fileName)==false){
			return;
		}
		// Asking for the track that is already playing does nothing, so it does not restart from
		// the beginning.
		if(fileName.Equals(playFileName)==true){
			return;
		}
		if(isOn==false){
			return;
		}
		playFileName=fileName;
		audioSource.clip = audioClips[fileName] ;
		

		audioSource.Play();
	}
	private void StopBgm(){
		// Clearing the name lets Play start the same track again.
		playFileName = string.Empty;
		audioSource.Stop();
	}

	private void OnOff(){
		isOn=!isOn;
		PlayerPrefs.SetInt("BgmControl", isOn?0:1);

		if (isOn == false) {
			StopBgm();
		}
	}



	public static void Init() {
		Inst.InitData ();
	}
	public static void Play(string fileName) {
		Inst.PlayBgm ( fileName);
	}
	public static void Stop() {
		Inst.StopBgm ();
	}
	public static void ToggleOnOff() {
		Inst.OnOff ();
	}
	public static bool IsOn() {
		return Inst.isOn;
	}

	public static void SetPitch (float pitch){
		Inst.audioSource.pitch = pitch;
	}


	private static BgmControl Inst {
		get {
			if (inst == null) {
				lock (lockObj) {
					if (inst == null) {
						inst = Factory.MakeBgmControlDontDestroy ();
						Inst.InitData ();
					}
				}
			}
			return inst;
		}
	}
}
