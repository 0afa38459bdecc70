/*
 * MonoBehaviour whose Start and Update bodies are empty, so attaching it has no effect.
 */
using System;
using UnityEngine;
using DG.Tweening;
using Meltetor.UI;
using Meltetor.UI.Interface;
using Meltetor.StateMachines;
using Meltetor.VR;
using VRacer.DataModel;
using VRacer.UI.View;
using Random = UnityEngine.Random;

public class TrackEditorLoadingState : MonoBehaviour
{
	void Start()
	{
	
	}
	
	void Update()
	{
	
	}
}
