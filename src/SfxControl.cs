/*
 * The first Play goes through Inst, which makes the persistent object via Factory once under a
 * lock; InitData then adds one AudioSource and loads every asset under defualtPath into audioClips
 * by asset name. Each Play looks its name up there and does nothing for an unknown one.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Plays sound effects once each from Resources under Sound/Sfx, made and kept like BgmControl.
/// </summary>
public class SfxControl : MonoBehaviour {
	private string defualtPath = "Sound/Sfx/";
	private Dictionary<string, AudioClip> audioClips = new Dictionary<string, AudioClip>();

	private AudioSource	audioSource;

	private bool isInit;

	private static SfxControl inst = null;
	private static System.Object lockObj = new System.Object();

	private void InitData(){
		if(isInit == false) {
			isInit = true;
			audioSource = gameObject.AddComponent<AudioSource>();
			foreach(UnityEngine.Object obj in Resources.LoadAll(defualtPath)){
				// Add throws on a repeated asset name, so names under this folder must differ.
				audioClips.Add(obj.name, obj as AudioClip);
			}
		}
	}

	private void PlaySfx(string fileName){
		if(audioClips.ContainsKey(fileName)){
			audioSource.PlayOneShot(audioClips[fileName]);
		}
	}

	public static void Play(string fileName) {
		Inst.PlaySfx (fileName);
	}

	private static SfxControl Inst {
		get {
			if (inst == null) {
				lock (lockObj) {
					if (inst == null) {
						inst = Factory.MakeSfxControlDontDestroy ();
						inst.InitData ();
					}
				}
			}
			return inst;
		}
	}
}
