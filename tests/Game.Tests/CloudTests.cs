using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class CloudTests : GameTest
    {
        // The camera's view at the layer's depth: orthographic size 5 on a 1920 x 1080 screen.
        private const float Bottom = -5f, Top = 5f, Left = -16f / 9f * 5f, Right = 16f / 9f * 5f;
        private const float Speed = 2f;

        /// <summary>A cloud layer as a scene holds it: the main camera and a manager with a cloud prefab one unit high.</summary>
        private static CloudLayerManager BuildLayer(int clouds)
        {
            GameObject prefab = EngineHost.Prefab("Cloud", go =>
            {
                go.AddComponent<SpriteRenderer>().sprite = Sprite.Create("cloud", new Vector2(2f, 1f));
                go.AddComponent<ParallaxCloud>();
            });
            CloudLayerManager layer = null;
            EngineHost.Build(() =>
            {
                var camera = new GameObject("Main Camera");
                camera.tag = "MainCamera";
                camera.AddComponent<Camera>();
                camera.transform.position = new Vector3(0f, 0f, -10f);
                layer = new GameObject("CloudLayer").AddComponent<CloudLayerManager>();
                Play.Build.Set(layer, "cloudPrefabs", new List<GameObject> { prefab });
                Play.Build.Set(layer, "numberOfClouds", clouds);
                Play.Build.Set(layer, "minScrollSpeed", Speed);
                Play.Build.Set(layer, "maxScrollSpeed", Speed);
                Play.Build.Set(layer, "minScale", 1f);
                Play.Build.Set(layer, "maxScale", 1f);
            });
            return layer;
        }

        private static List<ParallaxCloud> Clouds() =>
            EngineHost.SceneObjects().Select(go => go.GetComponent<ParallaxCloud>()).Where(c => c != null).ToList();

        [Fact]
        public void CloudsScrollDownAndComeBackAtTheTopOnceTheyLeaveTheBottom()
        {
            BuildLayer(4);
            EngineHost.Frame();
            List<ParallaxCloud> clouds = Clouds();
            Assert.Equal(4, clouds.Count);
            var last = clouds.ToDictionary(c => c, c => c.transform.position);
            var cameBack = new HashSet<ParallaxCloud>();

            for (int frame = 0; frame < 6 * 60; frame++)
            {
                EngineHost.Frame();
                foreach (ParallaxCloud cloud in clouds)
                {
                    Vector3 now = cloud.transform.position;
                    if (now.y > last[cloud].y)
                    {
                        // Only once the whole cloud (half a unit above its centre) has gone below the view...
                        Assert.True(last[cloud].y + 0.5f >= Bottom && last[cloud].y - Speed / 60f + 0.5f < Bottom);
                        // ...and it comes back entirely above it, somewhere across the view.
                        Assert.Equal(Top + 0.5f, now.y, 3);
                        Assert.InRange(now.x, Left, Right);
                        cameBack.Add(cloud);
                    }
                    else
                    {
                        Assert.Equal(last[cloud].y - Speed / 60f, now.y, 3);
                        Assert.Equal(last[cloud].x, now.x, 3);
                    }
                    last[cloud] = now;
                }
            }

            // 12 units of scrolling: every cloud, wherever it started in the view, has gone round.
            Assert.Equal(4, cameBack.Count);
        }

        [Fact]
        public void ARecycledCloudIsConfiguredAgainByItsLayer()
        {
            CloudLayerManager layer = BuildLayer(1);
            EngineHost.Frame();
            ParallaxCloud cloud = Clouds().Single();
            cloud.transform.position = new Vector3(0f, Bottom - 0.4f, cloud.transform.position.z);

            // The layer's settings change while the cloud is still partly in view.
            Play.Build.Set(layer, "minScale", 3f);
            Play.Build.Set(layer, "maxScale", 3f);
            Play.Build.Set(layer, "minScrollSpeed", 6f);
            Play.Build.Set(layer, "maxScrollSpeed", 6f);
            Run(0.1f);

            // Three times larger, it re-enters one and a half units above the top, and falls at the new speed.
            Assert.Equal(new Vector3(3f, 3f, 1f), cloud.transform.localScale);
            float enteredAt = cloud.transform.position.y;
            Assert.InRange(enteredAt, Top + 1.5f - 6f * 0.1f, Top + 1.5f);
            Run(0.5f);
            Assert.Equal(enteredAt - 6f * 0.5f, cloud.transform.position.y, 3);
        }
    }
}
