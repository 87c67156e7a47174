/*
 * Checks that PlayerVisualAttachments.AttachVisual, given an anchor name the player has no child
 * for, creates no copy of the piece and logs a warning naming the anchor it looked for. The player
 * is built with a real "WingAnchor" child, so the misspelt "WingAncor" differs from it by one
 * letter.
 */
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class PlayerVisualAttachmentsTests : GameTest
    {
        [Fact]
        public void APieceWhoseAnchorThePlayerLacksIsNotAttachedAndTheWarningNamesIt()
        {
            GameObject piece = EngineHost.Prefab("ArmourPiece", go => go.AddComponent<SpriteRenderer>());
            PlayerVisualAttachments attachments = null;
            EngineHost.Build(() =>
            {
                var player = new GameObject("Player");
                attachments = player.AddComponent<PlayerVisualAttachments>();
                new GameObject("WingAnchor").transform.SetParent(player.transform, false);
            });

            // As PlayerStats calls it with an upgrade's prefab and anchor name (here misspelt).
            attachments.AttachVisual(piece, "WingAncor");
            EngineHost.Frame();

            // Child 0 is the WingAnchor, which must stay empty, and no clone of the piece may
            // exist anywhere in the scene.
            Assert.Equal(0, attachments.transform.GetChild(0).childCount);
            Assert.DoesNotContain(EngineHost.SceneObjects(), go => go.name == "ArmourPiece(Clone)");
            Assert.Contains(EngineHost.Log, l => l.type == LogType.Warning && l.message.Contains("'WingAncor'"));
        }
    }
}
