/*
 * Director for a test scene: it prepares the dust effect pool, sets the first Player it finds to
 * the Edge character, sends TestStart and forwards every input as a notification.
 */
using System;
using UnityEngine;


public class TestSceneDirector : SceneDirector
{
	private Player _player;


	// -------------------------------------
	// implementation - SceneDirector
	// -------------------------------------
	protected override void Awake()
	{
		base.Awake();
		Type = eDirectorType.Test;
		InitializeEffectObjects();
	}

    protected override void Start()
    {
		base.Start();

		_player = GameObject.FindObjectOfType<Player>();
		if (_player != null) { _player.SetCharacter(eCharacterType.Edge); }

		Notification.Send(Notifications.TestStart);
    }

	protected override void OnInput(InputBroadcaster.eInputType inputType)
	{
		BroadcastInputNotification(inputType);
	}
}
