/*
 * Scripts part of the tutorial's step logic as Unity coroutines. The shoot-wall intro builds a
 * list of timed TutorialStep entries, chosen by whether the player has reached this step before,
 * and runs them through ExecuteSteps. Some entries start helper coroutines, such as the power-up
 * spawner here, or pass a check such as AreCyclesStillSpawned. The speed-up coroutine spawns two
 * rival cycles, boosts them, and drives their turns in time with the music. Each of its timed
 * actions first checks that the tutorial is still on step 6 and, where it matters, that the cycle
 * still exists.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using CyclingArena;


public partial class TutorialStateManager : AnimEffectBox 
{
	// the Speed-Up Riders step: spawns Mr. Mean and Dr. Evil
	IEnumerator InitSpawnSpeedUpCycles()
	{
		// Set before spawning and cleared by ResetCyclesSpawned at the very end, so the flag
		// covers the whole lifetime of both rivals.
		cyclesSpawned = true;
		
		// The spawn offsets below are expressed in this cycle's local axes, so the rivals appear
		// relative to wherever the player is facing.
		CycleParameters player = GameManager.Instance.PlayerSelfData.CycleParameters;
		
		player.MoveCycleDigitally.RemoveWalls(false, true, false);
		
		// buff cycles
		Vector3 cycleSpeedUp1Position = player.transform.position + player.transform.right * powerUpSpeedUpCycle[0].x + player.transform.up * powerUpSpeedUpCycle[0].y + player.transform.forward * powerUpSpeedUpCycle[0].z;
		// Each entry of powerUpSpeedUpCycle is a local offset (x right, y up, z forward). Both
		// rivals copy the player's rotation, so they start heading the same way.
		CycleParameters cycleSpeedUp1 = SpawnCycle("Mr. Mean", new Color(0.2f, 0.2f, 0.2f, 1), cycleSpeedUp1Position, player.transform.rotation);
		Vector3 cycleSpeedUp2Position = player.transform.position + player.transform.right * powerUpSpeedUpCycle[1].x + player.transform.up * powerUpSpeedUpCycle[1].y + player.transform.forward * powerUpSpeedUpCycle[1].z;
		CycleParameters cycleSpeedUp2 = SpawnCycle("Dr. Evil", new Color(0.1f, 0.1f, 0.4f, 1), cycleSpeedUp2Position, player.transform.rotation);
		
		// Two rounds 0.25s apart, so each rival gets two SpeedUp power-ups. If the step changes,
		// the remaining rounds are skipped.
		for (int i = 0; i < 2 && currentStep == 6; i++)
		{
			yield return new WaitForSeconds(0.25f);
			// Each boost is both recorded in the cycle's PlayerData and applied to its movement
			// speed. Both calls are made for every boost.
			cycleSpeedUp1.PlayerData.AddPowerUp(PowerUp.PowerUpType.SpeedUp);
			cycleSpeedUp1.MoveCycleDigitally.PowerUpHandler.ChangeSpeed(PowerUp.PowerUpType.SpeedUp);
			
			cycleSpeedUp2.PlayerData.AddPowerUp(PowerUp.PowerUpType.SpeedUp);
			cycleSpeedUp2.MoveCycleDigitally.PowerUpHandler.ChangeSpeed(PowerUp.PowerUpType.SpeedUp);
		}
		
		// This and every later step-6 check lets the coroutine skip ahead to the cleanup at the
		// end once the player leaves the step.
		if (currentStep == 6)
		{
			yield return new WaitForSeconds(3f);
		}
		
		// The rivals turn in mirrored directions (Left for one, Right for the other), then turn
		// back after 0.65s and 0.7s, moving onto headings parallel to where they started.
		if (cycleSpeedUp1 != null && currentStep == 6)
		{
			cycleSpeedUp1.moveCycleDigitally.QueueTurn(MoveCycleDigitally.Direction.Left);
		}
		if (cycleSpeedUp2 != null && currentStep == 6)
		{
			cycleSpeedUp2.moveCycleDigitally.QueueTurn(MoveCycleDigitally.Direction.Right);
		}
		
		yield return new WaitForSeconds(0.65f);
		
		if (cycleSpeedUp1 != null && currentStep == 6)
		{
			cycleSpeedUp1.moveCycleDigitally.QueueTurn(MoveCycleDigitally.Direction.Right);
		}
		
		yield return new WaitForSeconds(0.05f);
		
		if (cycleSpeedUp2 != null && currentStep == 6)
		{
			cycleSpeedUp2.moveCycleDigitally.QueueTurn(MoveCycleDigitally.Direction.Left);
		}
		
		if (currentStep == 6)
		{
			// Waiting for the next bar makes the weaving below start on the music's bar boundary.
			yield return new WaitForSeconds(MusicManager.Instance.TimeToNextBar);
		}
		
		// This loop repeats until either rival is gone or the step ends. Each pass makes two
		// opposite turns 0.1s apart, mirrored between the rivals, and then waits for the next bar.
		while (cycleSpeedUp1 != null && cycleSpeedUp2 != null && currentStep == 6)
		{
			if (cycleSpeedUp1 != null && currentStep == 6)
			{
				cycleSpeedUp1.moveCycleDigitally.QueueTurn(MoveCycleDigitally.Direction.Right);
			}
			if (cycleSpeedUp2 != null && currentStep == 6)
			{
				cycleSpeedUp2.moveCycleDigitally.QueueTurn(MoveCycleDigitally.Direction.Left);
			}
			
			yield return new WaitForSeconds(0.1f);
			
			if (cycleSpeedUp1 != null && currentStep == 6)
			{
				cycleSpeedUp1.moveCycleDigitally.QueueTurn(MoveCycleDigitally.Direction.Left);
			}
			if (cycleSpeedUp2 != null && currentStep == 6)
			{
				cycleSpeedUp2.moveCycleDigitally.QueueTurn(MoveCycleDigitally.Direction.Right);
			}
			
			if (currentStep == 6)
			{
				yield return new WaitForSeconds(MusicManager.Instance.TimeToNextBar);
			}
		}

		// The loop exits as soon as either rival is gone. From here, each cycle that still exists
		// runs its own closing turns: the first makes three Right turns a bar apart, the second
		// three Left turns a beat apart.
		if (cycleSpeedUp1 != null && currentStep == 6)
		{
			cycleSpeedUp1.moveCycleDigitally.QueueTurn(MoveCycleDigitally.Direction.Right);
		}
		
		if (cycleSpeedUp1 != null && currentStep == 6)
		{
			yield return new WaitForSeconds(MusicManager.Instance.TimeToNextBar);
		}
		
		if (cycleSpeedUp1 != null && currentStep == 6)
		{
			cycleSpeedUp1.moveCycleDigitally.QueueTurn(MoveCycleDigitally.Direction.Right);
		}
		
		if (cycleSpeedUp1 != null && currentStep == 6)
		{
			yield return new WaitForSeconds(MusicManager.Instance.TimeToNextBar);
		}
		
		if (cycleSpeedUp1 != null && currentStep == 6)
		{
			cycleSpeedUp1.moveCycleDigitally.QueueTurn(MoveCycleDigitally.Direction.Right);
		}
		if (cycleSpeedUp2 != null && currentStep == 6)
		{
			cycleSpeedUp2.moveCycleDigitally.QueueTurn(MoveCycleDigitally.Direction.Left);
		}
		
		if (cycleSpeedUp2 != null && currentStep == 6)
		{
			yield return new WaitForSeconds(MusicManager.Instance.TimeToNextBeat);
		}
		
		if (cycleSpeedUp2 != null && currentStep == 6)
		{
			cycleSpeedUp2.moveCycleDigitally.QueueTurn(MoveCycleDigitally.Direction.Left);
		}
		
		if (cycleSpeedUp2 != null && currentStep == 6)
		{
			yield return new WaitForSeconds(MusicManager.Instance.TimeToNextBeat);
		}
		
		if (cycleSpeedUp2 != null && currentStep == 6)
		{
			cycleSpeedUp2.moveCycleDigitally.QueueTurn(MoveCycleDigitally.Direction.Left);
		}
		
		// player timed out
		if (cycleSpeedUp2 != null && currentStep != 6)
		{
			// Crashing the rivals through their collision handler is limited to the case where the
			// step has changed. The null second argument is passed as is.
			cycleSpeedUp2.MoveCycleDigitally.CycleCollisions.CycleCrashed(cycleSpeedUp2.collider, null);
		}
		if (cycleSpeedUp1 != null && currentStep != 6)
		{
			cycleSpeedUp1.MoveCycleDigitally.CycleCollisions.CycleCrashed(cycleSpeedUp1.collider, null);
		}
		
		// Cleanup the cycles
		ResetCyclesSpawned();
	}
	
	IEnumerator EnterShootWallIntroStep()
	{
		// Clips 0 and 1 of this audio set are voiced over the two "true master" lines below.
		AudioFileManager voiceFiles = AudioFileManager.GetInstanceByName("VoiceFiles_08");
		
		// first: Build a step list
		var steps = new List<TutorialStep>();
		
		// This is true when the player is past the furthest step reached so far. Example:
		// CurrentStep 6 and MaxAllowedProStep 6 gives 6 < 7, so it is a first play-through with
		// the long version. MaxAllowedProStep 7 gives 7 < 7, false, so the short repeat text is
		// used.
		bool firstPlayThrough = MaxAllowedProStep < CurrentStep + 1;
		
		if (firstPlayThrough)
		{
			steps.Add(new TutorialStep(waitTimeLong, "Relax, and take a deep breath, {0}!", PlayerName));
			steps.Add(new TutorialStep(waitTimeLong, "Experience the unexpected, right?"));
			steps.Add(new TutorialStep(waitTimeUsual, "Right! That's what this game really is about!"));
			
			// The first voiced line waits a fixed 8.1s instead of one of the shared wait
			// constants.
			steps.Add(new TutorialStep(8.1f, voiceFiles.GetFile(0), "A true master expects nothing, but is prepared for everything ..."));
			steps.Add(new TutorialStep(waitTimeUsual, voiceFiles.GetFile(1), "... which is one of the keys to seeing what's going on below the surface!"));
			steps.Add(new TutorialStep(waitTimeUsual, "I just had to get that straight before giving you shooting powers ;-)"));
			steps.Add(new TutorialStep(waitTimeUsual, "So, it's time to learn about shooting trace-walls, {0}", PlayerName));
			// This constructor form passes a coroutine to run for the step, here the ShootWall
			// power-up spawner, along with null and false.
			steps.Add(new TutorialStep(waitTimeQuick, InitSpawnPowerUpsShootWall, null, false, "So let me give you something to play with ..."));
		}
		else
		{
			steps.Add(new TutorialStep(waitTimeUsual, "Ah - you like to repeat shooting trace-walls, {0} - good idea!", PlayerName));
			steps.Add(new TutorialStep(waitTimeUsual, "Remember: You only shoot trace-walls, and *not* other players!"));
			steps.Add(new TutorialStep(waitTimeQuick, InitSpawnPowerUpsShootWall, null, false, "And don't forget: Generosity rules!"));
		}
		
		steps.Add(new TutorialStep(waitTimeUsual, ";-)"));
		steps.Add(new TutorialStep(waitTimeLong, "Collect as many as you wish, {0}, these come for free, no strings attached ...", PlayerName));
		
		steps.Add(new TutorialStep(waitTimeLong, "And get ready for some shooting fun ..."));
		steps.Add(new TutorialStep(waitTimeLong, "And notice, that the counter has a limit at 9 - but you can still collect and use more than that!"));
		steps.Add(new TutorialStep(waitTimeLong, ":-)"));
		steps.Add(new TutorialStep(waitTimeLong, ";-)"));
		
		// This step is tied to the X key, which the text names as the shoot button.
		steps.Add(new TutorialStep(waitTimeLong, KeyCode.X, "Have you already collected all of them? Shoot your own trace-wall, when you have - use X to shoot!"));
		steps.Add(new TutorialStep(waitTimeUsual, "Good - that's one thing you could do if you don't have a TraceOFF power-up"));
		steps.Add(new TutorialStep(waitTimeUsual, "Be very careful: It takes a moment before the trace-wall disappears after you shot it."));
		steps.Add(new TutorialStep(waitTimeUsual, "Did you notice that when you shot your own trace-wall? But don't worry: Tutorial-Safe-Mode activated ;-)"));
		
		steps.Add(new TutorialStep(waitTimeUsual, "So now let me give you a little challenge to practice this ..."));
		// InitSpawnCyclesForShootWall is started here, and the text that follows covers the time
		// the player spends with those cycles.
		steps.Add(new TutorialStep(waitTimeLong, InitSpawnCyclesForShootWall, null, false, "Relax, take a deep breath - and just watch this (remember to use full camera control!)"));
		
		
		if (firstPlayThrough)
		{
			steps.Add(new TutorialStep(waitTimeUsual, "It took me weeks to program this, it was SO difficult!"));
			steps.Add(new TutorialStep(waitTimeUsual, "Just kidding ;-) with all the groundwork done, this was just another sunny Sunday noon."));
			steps.Add(new TutorialStep(waitTimeUsual, "Keep in mind: This is almost the last step in the tutorials"));
			steps.Add(new TutorialStep(waitTimeUsual, "So when I got here - just like you, {0} - I had all the hard work already done ;-)", PlayerName));
			steps.Add(new TutorialStep(waitTimeUsual, "IMPORTANT: If you feel you're getting too close to shoot - just do a left/left/right/right or right/right/left/left combination"));
			steps.Add(new TutorialStep(waitTimeUsual, "That'll give you some extra time ..."));
			steps.Add(new TutorialStep(waitTimeLong, ":-)"));
		}
		else
		{
			steps.Add(new TutorialStep(waitTimeUsual, "Let me tell you a story:"));
			steps.Add(new TutorialStep(waitTimeUsual, "There was once a boy who dreamt of creating computers games"));
			steps.Add(new TutorialStep(waitTimeUsual, "This boy later cultivated a habit of typing a lot"));
			steps.Add(new TutorialStep(waitTimeUsual, "Some people don't like to read all that"));
			steps.Add(new TutorialStep(waitTimeUsual, "But for those who don't like to read a lot, but still like to play the tutorials this guy creates, you know, since he's a really nice guy, he added a nice feature to skip stuff:"));
			steps.Add(new TutorialStep(waitTimeUsual, "You can skip this stuff by pressing ENTER aka the RETURN key"));
		}
		
		// Unlike the spawning steps, this one passes AreCyclesStillSpawned and true. It is the
		// last step in the list that refers to the challenge cycles.
		steps.Add(new TutorialStep(waitTimeLong, null, AreCyclesStillSpawned, true, ";-)"));
		steps.Add(new TutorialStep(waitTimeUsual, "Whatever you did, {0} - well done ;-)", PlayerName));
		steps.Add(new TutorialStep(waitTimeUsual, "Remember that you can easily repeat this by using the tutorial navigation, and:"));
		steps.Add(new TutorialStep(waitTimeUsual, "You can really try many different ways of handling the other cycles in this section - be creative!"));
		
		// The final entry starts the fade-out to white while announcing the next power-up.
		steps.Add(new TutorialStep(waitTimeUsual, InitHarshFadeOutWithFadeToWhite, null, false, "So, {0} - now comes the final power-up: Bullet-Time!", PlayerName));
		
		// Stored before execution starts, so the step count is already set when the first step
		// runs.
		currentSubStepCount = steps.Count;
		
		IEnumerator stepEnumerator = ExecuteSteps(steps, 0, true);
		
		// ExecuteSteps is stepped by hand and each value it yields is passed on. Its waits
		// therefore happen inside this coroutine, which ends only when every step has run.
		while (stepEnumerator.MoveNext())
		{
			yield return stepEnumerator.Current;
		}
	}
	
	IEnumerator InitSpawnPowerUpsShootWall()
	{
		// Spawning waits for the next beat, and each power-up after it comes one beat later.
		yield return new WaitForSeconds(MusicManager.Instance.TimeToNextBeat);
		
		CycleParameters player = GameManager.Instance.PlayerSelfData.CycleParameters;
		
		// keepSpawning is checked before every spawn in both loops, so clearing it elsewhere stops
		// the rest of the power-ups from spawning.
		keepSpawning = true;
		
		// spawn powerups in front of the player in the air
		for (int i = 0; i < powerUpPositionsShootWall.Length && keepSpawning; i++)
		{
			// Position and launch velocity are both converted from local offsets using the
			// player's axes. The velocity array is read with the same index, so it must be at
			// least as long as the position array.
			Vector3 pos = player.transform.position + player.transform.forward * powerUpPositionsShootWall[i].z + player.transform.up * powerUpPositionsShootWall[i].y + player.transform.right * powerUpPositionsShootWall[i].x;
			Vector3 vel = player.transform.forward * powerUpInitVelocityShootWall[i].z + player.transform.up * powerUpInitVelocityShootWall[i].y + player.transform.right * powerUpInitVelocityShootWall[i].x;
			SpawnPowerUp(PowerUp.PowerUpType.ShootWall, pos, jumpingPowerups);
			jumpingPowerupsVelocities.Add(vel);
			
			yield return new WaitForSeconds(MusicManager.Instance.TimeToNextBeat);
		}
		
		// spawn powerups above the player, heading downwards
		for (int i = 0; i < powerUpPositionsShootWall.Length && keepSpawning; i++)
		{
			// This pass reuses the sideways and forward offsets, but sets the height to 100 units
			// above the player. These power-ups go into fallingPowerups and get no stored
			// velocity.
			Vector3 pos = player.transform.position + player.transform.forward * powerUpPositionsShootWall[i].z + player.transform.up * 100f + player.transform.right * powerUpPositionsShootWall[i].x;
			SpawnPowerUp(PowerUp.PowerUpType.ShootWall, pos, fallingPowerups);
			
			yield return new WaitForSeconds(MusicManager.Instance.TimeToNextBeat);
		}
	}
}
