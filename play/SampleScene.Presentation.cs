// The start's SampleScene: presentation and tools. The background (cloud layers, particles following the
// player) and feedback (wing trails, the hull's visual anchor); the audio and music managers
// with the options buttons that call them; the tutorial popup; the fonts; the
// debug tools.
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using static Play.Build;

namespace Play
{
    public static partial class SampleScene
    {
        /// <summary>
        /// This reads parts.Player and parts.Hud, so Player and Hud must already have run.
        /// </summary>
        static partial void Presentation(Parts parts)
        {
            // The far layer has more, slower and fainter clouds (6, speed 0.5 to 1, alpha 0.4 to
            // 0.7) at z 20. Its sorting order of -10 draws it behind the near layer's -5.
            CloudLayer("CloudLayerFar", 6, 0.5f, 1f, 20f, -10, 0.4f, 0.7f);
            CloudLayer("CloudLayerNear", 3, 1.5f, 2.5f, 10f, -5, 0.7f, 1f);
            var background = Obj("BackgroundParticles").AddComponent<BackgroundParticlesController>();
            // No ParticleSystem is added here, so this relies on one being on the object once
            // BackgroundParticlesController is added.
            var drift = background.GetComponent<ParticleSystem>().velocityOverLifetime;
            // This sets the particles' velocity y component to -2.
            drift.y = -2f;

            Transform player = parts.Player.transform;
            var trails = new ParticleSystem[2];
            for (int i = 0; i < 2; i++)
            {
                // Index 0 is the left trail at x -0.35, and index 1 the right at +0.35, both 0.1
                // below the ship's centre. The array order matters because trails[0] and trails[1]
                // are passed as left and right.
                trails[i] = Obj(i == 0 ? "LeftWingTrail" : "RightWingTrail", player).AddComponent<ParticleSystem>();
                trails[i].transform.localPosition = new Vector3(i == 0 ? -0.35f : 0.35f, -0.1f, 0f);
            }
            Set(parts.Player.AddComponent<WingTrailController>(), "leftWingTrail", trails[0], "rightWingTrail", trails[1]);
            Obj("HullAnchor", player).transform.localPosition = new Vector3(0f, 0.2f, 0f);

            var audio = Obj("AudioManager").AddComponent<AudioManager>();
            Set(audio,
                "musicSource", Obj("MusicSource", audio.transform).AddComponent<AudioSource>(),
                "sfxSource", Obj("SfxSource", audio.transform).AddComponent<AudioSource>(),
                "musicMixerGroup", AudioMixerGroup.Create("Music"),
                "sfxMixerGroup", AudioMixerGroup.Create("SFX"),
                "defaultBackgroundMusic", AudioClip.Create("RunTheme", 90f));
            // The menu theme has its own AudioSource, separate from AudioManager's two sources. It
            // loops but does not play on awake, so only the Música button starts it.
            var music = Obj("MusicManager").AddComponent<AudioSource>();
            music.clip = AudioClip.Create("MenuTheme", 60f);
            music.loop = true;
            music.playOnAwake = false;
            var musicManager = music.gameObject.AddComponent<MusicManager>();

            Transform options = Ui("AudioOptions", parts.Hud.transform).transform;
            Button("MusicPlayButton", options, musicManager, nameof(MusicManager.PlayMusic), "Música");
            Button("MusicStopButton", options, musicManager, nameof(MusicManager.StopMusic), "Silencio");
            Button("RunMusicStopButton", options, audio, nameof(AudioManager.StopMusic), "Parar música de la partida");
            // With no target given, the button's only listener is this persistent one, which calls
            // SetMusicVolume with a fixed 0.5; the effects button does the same with 0.25.
            Button("MusicVolumeButton", options, null, null, "Música 50%").onClick.AddPersistentListener(audio, nameof(AudioManager.SetMusicVolume), 0.5f);
            Button("SfxVolumeButton", options, null, null, "Efectos 25%").onClick.AddPersistentListener(audio, nameof(AudioManager.SetSFXVolume), 0.25f);

            GameObject popup = EngineHost.Prefab("TutorialPopup", p =>
            {
                p.AddComponent<Image>();
                p.AddComponent<CanvasGroup>();
                Obj("TutorialText", p.transform).AddComponent<Text>();
            });
            // The popup is only a prefab. TutorialManager gets the HUD canvas as mainCanvas,
            // presumably to spawn it under.
            Set(Obj("TutorialManager").AddComponent<TutorialManager>(), "tutorialPopupPrefab", popup, "mainCanvas", parts.Hud);

            // One font asset is shared by the font manager and the font tester.
            TMP_FontAsset font = EngineHost.Asset<TMP_FontAsset>("Rewards SDF");
            Set(Obj("FontManager").AddComponent<FontManager>(), "mainFont", font);
            Set(Obj("FontTester").AddComponent<FontTester>(), "testFont", font);

            Obj("HomingMissileDebugger", null, typeof(HomingMissileDebugger));
        }

        /// <summary>A layer of clouds: the manager, with one cloud prefab, spawns and recycles them.</summary>
        static void CloudLayer(string name, int clouds, float minSpeed, float maxSpeed, float z, int sortingOrder, float minAlpha, float maxAlpha)
        {
            // The prefab is named after the layer, for example CloudLayerFarCloud, so the two
            // layers make two separate prefabs with 3 by 1.5 cloud sprites.
            GameObject cloud = EngineHost.Prefab(name + "Cloud", go =>
            {
                go.AddComponent<SpriteRenderer>().sprite = Sprite.Create("Cloud", new Vector2(3f, 1.5f));
                go.AddComponent<ParallaxCloud>();
            });
            Set(Obj(name).AddComponent<CloudLayerManager>(),
                "numberOfClouds", clouds,
                "cloudPrefabs", new List<GameObject> { cloud },
                "minScrollSpeed", minSpeed,
                "maxScrollSpeed", maxSpeed,
                "layerZPosition", z,
                "baseSortingOrder", sortingOrder,
                "minAlpha", minAlpha,
                "maxAlpha", maxAlpha);
        }
    }
}
