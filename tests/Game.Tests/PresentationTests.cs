/*
 * Checks what the player sees and hears around a run of SampleScene: parallax cloud layers, the
 * hull plate, the wing trail and background particles that follow movement input, camera shake,
 * slow motion and hit stop on Time.timeScale, the music and effects audio sources with their
 * option buttons, the dive-bomber tutorial popups that slow time, and fonts given to texts. Each
 * test starts the scene, steps frames with Run or LongRun.Until, drives input through Do commands,
 * and then reads components found by name.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class PresentationTests : GameTest
    {
        /// <summary>
        /// Compares names exactly, so instantiated objects must be looked up with their "(Clone)"
        /// suffix. Every match in the scene is returned, which is how the tests count cloud
        /// instances.
        /// </summary>
        private static GameObject[] Named(string name) => EngineHost.SceneObjects().Where(go => go.name == name).ToArray();

        [Fact]
        public void CloudsScrollAndTheShipsTrailsParticlesPlateAndCameraShakeFollowThePlay()
        {
            Saved(("UpgradeLevel_Max_Health", 1));
            StartScene("SampleScene");
            Run(0.2f);
            // The scene is expected to hold six far clouds under their layer's parent and three
            // near clouds.
            GameObject[] far = Named("CloudLayerFarCloud(Clone)"), near = Named("CloudLayerNearCloud(Clone)");
            Assert.Equal((6, 3), (far.Length, near.Length));
            Assert.All(far, c => Assert.Equal("CloudLayerFar_Clouds", c.transform.parent.name));
            // Takes a snapshot of the near clouds' heights so their drift can be checked after the
            // movement below.
            float[] heights = near.Select(c => c.transform.position.y).ToArray();
            Assert.Equal("HullAnchor", Assert.Single(Named("HullPlate(Clone)")).transform.parent.name);

            ParticleSystem trail = EngineHost.Find("LeftWingTrail").GetComponent<ParticleSystem>();
            ParticleSystem background = EngineHost.Find("BackgroundParticles").GetComponent<ParticleSystem>();
            Assert.False(trail.emission.enabled);
            Do("press Move 1 0");
            Run(0.3f);
            Assert.True(trail.emission.enabled);
            // While Move is held to the right, the trail emits at 50 per second and the background
            // particles drift at (-5, -2). Letting go turns the trail off again and zeroes the
            // drift along x.
            Assert.Equal(50f, trail.emission.rateOverTime.constant, 3);
            Assert.Equal((-5f, -2f), (background.velocityOverLifetime.x.constant, background.velocityOverLifetime.y.constant));
            Do("release Move");
            Run(0.1f);
            Assert.False(trail.emission.enabled);
            Assert.Equal(0f, background.velocityOverLifetime.x.constant);
            // Lower than they were, or come round to the top again.
            Assert.All(near.Select((c, i) => (c.transform.position.y, heights[i])), h => Assert.True(h.Item1 < h.Item2 || h.Item1 > 5f));

            // A hit on an enemy shakes the camera, which comes back to its place.
            Transform camera = Camera.main.transform;
            // Allows up to 30 s of play for a hit to move the camera away from its rest position
            // of (0, 0, -10). Any offset must stay under 0.3 units, and the camera must be exactly
            // back at rest within 0.5 s.
            Assert.True(LongRun.Until(() => camera.localPosition != new Vector3(0f, 0f, -10f), 30f));
            Assert.True((camera.localPosition - new Vector3(0f, 0f, -10f)).magnitude < 0.3f);
            Assert.True(LongRun.Until(() => camera.localPosition == new Vector3(0f, 0f, -10f), 0.5f));
        }

        [Fact]
        public void SlowMotionDoesNotStackAndAHitStopFreezesTimeWithinIt()
        {
            StartScene("SampleScene");
            TimeManager time = Find<TimeManager>();
            // The second call is made while the first slow motion is still running, so it is
            // ignored. Only the first call's scale of 0.5 applies, and fixedDeltaTime becomes 0.02
            // × 0.5 = 0.01.
            time.DoSlowmotion(1f, 0.5f);
            time.DoSlowmotion(3f, 0.2f);
            Assert.Equal((0.5f, 0.01f), (Time.timeScale, Time.fixedDeltaTime));
            // A hit stop during slow motion holds the scale at 0 for its 0.1 s. Afterwards the
            // scale goes back to a value between 0.01 and 0.5, not all the way to 1.
            time.DoHitStop(0.1f);
            Run(0.05f);
            Assert.Equal(0f, Time.timeScale);
            Run(0.1f);
            Assert.InRange(Time.timeScale, 0.01f, 0.5f);
            // The slow motion lasts a second of real time, whatever the scale.
            Run(0.9f);
            // After 0.05 + 0.1 + 0.9 = 1.05 s of Run, the one-second slow motion is over, so the
            // scale and the fixed step are back to 1 and 0.02.
            Assert.Equal((1f, 0.02f), (Time.timeScale, Time.fixedDeltaTime));
        }

        [Fact]
        public void TheRunsMusicPlaysTheOptionsSetVolumesAndMenuMusicAndTheDronesLaserSounds()
        {
            Saved(("UpgradeLevel_drone_companion_system", 1));
            StartScene("SampleScene");
            AudioSource music = EngineHost.Find("MusicSource").GetComponent<AudioSource>();
            AudioSource effects = EngineHost.Find("SfxSource").GetComponent<AudioSource>();
            AudioSource menuMusic = Find<MusicManager>().GetComponent<AudioSource>();
            Assert.True(music.isPlaying);
            Assert.Equal("RunTheme", music.clip.name);

            // All three buttons are clicked in a single Do. The expected volumes are 0.5 for music
            // and 0.25 for effects, and the run music stops playing.
            Do("click MusicVolumeButton", "click SfxVolumeButton", "click RunMusicStopButton");
            Assert.Equal((0.5f, 0.25f), (music.volume, effects.volume));
            Assert.False(music.isPlaying);
            Do("click MusicPlayButton");
            Assert.True(menuMusic.isPlaying);
            Assert.Equal("MenuTheme", menuMusic.clip.name);
            Do("click MusicStopButton");
            Assert.False(menuMusic.isPlaying);

            // The drone's laser: its start sound at the drone through the effects' mixer group, its loop on the drone.
            Assert.True(LongRun.Until(() => Logged("activó láser hacia"), 15f));
            AudioSource shot = Assert.Single(Named("OneShotAudio")).GetComponent<AudioSource>();
            Assert.Equal(("DroneLaserStart", "SFX", 1f), (shot.clip.name, shot.outputAudioMixerGroup.name, shot.spatialBlend));
            Assert.True(shot.isPlaying);
            AudioSource loop = EngineHost.Find("LaserLoopAudio").GetComponent<AudioSource>();
            Assert.Equal("DroneLaserLoop", loop.clip.name);
            Assert.True(loop.isPlaying);
        }

        [Fact]
        public void ADiveBomberSlowsTimeUnderItsPopupUntilAKeyAfterTheFadeIn()
        {
            StartScene("SampleScene");
            // Waits for up to 120 s of play until a dive bomber brings up the first tutorial.
            // While it shows, the time scale is 0.05.
            Assert.True(LongRun.Until(() => EngineHost.Find("TutorialText") != null, 120f));
            Assert.Contains("TutorialText: ¡Esquiva este ataque!", Do("texts"));
            Assert.Equal(0.05f, Time.timeScale);
            // A boss laser's tutorial (BossLaserProjectile's first shot) meanwhile waits for this popup to go.
            TutorialManager.Instance.TryShowLaserCounterTutorial(Find<PlayerMovement>().transform);

            // A key during the popup's fade-in is not taken as the answer.
            Do("key Space");
            Run(1f);
            Assert.NotNull(EngineHost.Find("TutorialText"));
            Assert.Equal(0.05f, Time.timeScale);
            Do("key Space");
            Run(1f);
            // Only one TutorialText is left, showing the laser tutorial's line, so it has taken
            // the place of the first popup and not been added beside it.
            Assert.Equal(new[] { "TutorialText: ¡Usa el DASH para contraatacar!" }, Do("texts").Where(t => t.StartsWith("TutorialText")));
            Assert.Equal(0.05f, Time.timeScale);
            Do("key Space");
            Run(0.5f);
            Assert.Null(EngineHost.Find("TutorialText"));
            // Once the last popup closes, the scale returns to 1.
            Assert.Equal(1f, Time.timeScale);
        }

        [Fact]
        public void TheFontTesterShowsPlus999AndTheFontManagerGivesTheRewardTextsTheMainFont()
        {
            StartScene("SampleScene");
            TMP_FontAsset font = FontManager.Instance.GetMainFont();
            // The T key brings up the font tester. Its text must then use the same asset that
            // GetMainFont returns.
            Assert.Contains("FontTest: +999", Do("key T", "texts"));
            Assert.Same(font, EngineHost.Find("FontTest").GetComponent<TMP_Text>().font);

            // A reward on the field: the Guardian's gold (brought and felled at once here).
            EnemySpawner.OnWaveCycleCompleted(1);
            Assert.True(LongRun.Until(() => Find<BossController>() != null && Find<BossController>().transform.position.y < 4f, 10f));
            Find<BossHealth>().TakeDamage(10000f);
            Assert.True(LongRun.Until(() => Find<CurrencyPickup>() != null, 1f));
            // Runs FontManager's menu command once the pickup exists, then moves the player up.
            // Within 3 s a gold pickup effect appears that uses the main font and reads "+"
            // followed by an amount.
            Do("menu FontManager Configurar Fuentes en Pickups", "press Move 0 1");
            Assert.True(Logged("FontManager: Fuente asignada a CurrencyPickup.fontAsset"));
            Assert.True(LongRun.Until(() => EngineHost.Find("PickupEffect_Gold") != null, 3f));
            Assert.Same(font, EngineHost.Find("PickupEffect_Gold").GetComponent<TMP_Text>().font);
            Assert.Contains(Do("texts"), t => t.StartsWith("PickupEffect_Gold: +"));
        }
    }
}
