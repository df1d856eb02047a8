/*
 * Reskins a slugcat's body and tail sprites with "Cosmo" elements, animates the tail texture
 * through three frames, draws three radial selection boxes around the head, and spawns up to two
 * CircleSymbol rings whose sizes come from save data and options. PlayerGraphicsModule is driven
 * from the player's InitSprites, DrawSprites, Update and AddToContainer, and reaches the
 * PlayerGraphics only through a weak reference. The box sprites are appended after the leaser's
 * existing sprites, starting at startIndex. AddToContainer rebuilds the front and back containers
 * that the rings draw into, so InitSprites drops the rings and the next Update builds them again.
 */
using IL.MoreSlugcats;
using RWCustom;
using System;
using System.Linq;
using UnityEngine;
using static Nutils.hook.DeathSaveDataHook;

namespace TheCosmospectre.Hooks
{
    internal class PlayerGraphicsModule
    {
        /// <summary>
        /// Each entry point returns early once the PlayerGraphics has been collected; the weak
        /// reference does not keep it alive.
        /// </summary>
        private WeakReference<PlayerGraphics> playerRef;
        /// <summary>
        /// The entries stay null until InitSprites fills them, which is why AddToContainer reaches
        /// them with ?.
        /// </summary>
        private SelectBox[] boxes;

        private FContainer frontContainer;
        private FContainer backContainer;
        /// <summary>
        /// Counts 0 to 14 in Update. frame / 5 is then 0 to 2, so DrawSprites picks tail texture 1,
        /// 2 or 3, each held for five updates.
        /// </summary>
        private int frame;
        private Effects.CircleSymbol symbol;
        private Effects.CircleSymbol symbol2;

        public PlayerGraphicsModule(PlayerGraphics self) 
        {
            playerRef = new WeakReference<PlayerGraphics>(self);
            boxes = new SelectBox[3];
        }
        /// <summary>
        /// Stays int.MaxValue until InitSprites runs, so the length check in AddToContainer fails
        /// until the box sprites have been appended.
        /// </summary>
        int startIndex = int.MaxValue;
        public void InitSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam)
        {
            if (!playerRef.TryGetTarget(out var self))
                return;

            (sLeaser.sprites[2] as TriangleMesh).element = Futile.atlasManager.GetElementWithName("CosmoTailTexture" + "0");
            // If the leaser held 12 sprites, the boxes take indexes 12, 13 and 14.
            startIndex = sLeaser.sprites.Length;
            Array.Resize(ref sLeaser.sprites, startIndex + boxes.Length);

            var length = boxes.Length;
            for (int i = 0; i < boxes.Length; i++)
            {
                // With three boxes, (i - 1) * 360 / 3 centres them at -120, 0 and 120 degrees,
                // with an inner radius of 70 and an outer radius of 100.
                boxes[i] = new SelectBox(i + startIndex, (i - 1) * 360f / length, 70f, 100f);
                boxes[i].InitiateSprites(sLeaser, rCam);
            }

            // The rings draw into the containers AddToContainer replaces, so both are dropped and
            // the next Update builds them again.
            symbol?.Destroy();
            symbol2?.Destroy();
            symbol = symbol2 = null;
            // Passing null makes AddToContainer fall back to the Midground container for the ring
            // containers.
            AddToContainer(sLeaser, rCam, null);
        }

        public void DrawSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, float timeStacker, Vector2 camPos)
        {
            if (!playerRef.TryGetTarget(out var self))
                return;

            var tail = sLeaser.sprites[2] as TriangleMesh;
            for (int j = tail.vertices.Length - 1; j >= 0; j--)
            {
                // Vertices come in pairs, where j / 2 is the step along the tail and j % 2 picks
                // the edge. With 16 vertices, vertex 5 gets along = 2 / 8 = 0.25 and v = 1. These
                // values are then mapped into the element's sub-rectangle of the atlas.
                float along = (float)(j / 2) / (tail.vertices.Length / 2);
                Vector2 uv = new Vector2(along, j % 2);
                uv.x = Mathf.Lerp(tail.element.uvBottomLeft.x, tail.element.uvTopRight.x, uv.x);
                uv.y = Mathf.Lerp(tail.element.uvBottomLeft.y, tail.element.uvTopRight.y, uv.y);
                tail.UVvertices[j] = uv;
            }
            // Interpolates between the previous and current physics positions by timeStacker.
            Vector2 headPos = Vector2.Lerp(self.drawPositions[0, 1], self.drawPositions[0, 0], timeStacker);
            Vector2 hipsPos = Vector2.Lerp(self.drawPositions[1, 1], self.drawPositions[1, 0], timeStacker);
            // The tail root sits a quarter of the way from the hips toward the head.
            Vector2 segmentStart = (hipsPos * 3f + headPos) / 4f;
            // A fully malnourished player (1) gets widthScale 0.8, a tail 20% narrower.
            float widthScale = 1f - 0.2f * self.malnourished;
            float width = 10f;
            // Each segment writes vertices k*4 to k*4+3, and the last segment writes only a single
            // tip vertex. The first quad's base is 10 wide, and each later base reuses the
            // previous segment's stretched * rad * 2 so the quads join.
            for (int k = 0; k < self.tail.Length; k++)
            {
                Vector2 segmentPos = Vector2.Lerp(self.tail[k].lastPos, self.tail[k].pos, timeStacker);
                Vector2 dir = (segmentPos - segmentStart).normalized;
                Vector2 perp = Custom.PerpendicularVector(dir);
                // Pushes each base forward and each far end backward by a fifth of the segment
                // length, so neighbouring quads overlap. It is zeroed on the first segment so the
                // root stays at segmentStart.
                float overlap = Vector2.Distance(segmentPos, segmentStart) / 5f;
                if (k == 0)
                {
                    overlap = 0f;
                }
                tail.MoveVertice(k * 4, segmentStart - perp * width * widthScale + dir * overlap - camPos);
                tail.MoveVertice(k * 4 + 1, segmentStart + perp * width * widthScale + dir * overlap - camPos);
                if (k < self.tail.Length - 1)
                {
                    tail.MoveVertice(k * 4 + 2, segmentPos - perp * self.tail[k].stretched * self.tail[k].rad * 2f * widthScale - dir * overlap - camPos);
                    tail.MoveVertice(k * 4 + 3, segmentPos + perp * self.tail[k].stretched * self.tail[k].rad * 2f * widthScale - dir * overlap - camPos);
                }
                else
                {
                    tail.MoveVertice(k * 4 + 2, segmentPos - camPos);
                }
                width = self.tail[k].stretched * self.tail[k].rad * 2f;
                segmentStart = segmentPos;
            }

            // Once replaced, a name starts with "Cosmo" and no longer matches any prefix, so each
            // element is prefixed only once.
            foreach (var s in sLeaser.sprites)
            {
                if (s.element.name.StartsWith("PlayerArm") || s.element.name.StartsWith("Body") ||
                    s.element.name.StartsWith("Face") || s.element.name.StartsWith("Head") ||
                    s.element.name.StartsWith("Hips") || s.element.name.StartsWith("Leg") ||
                    s.element.name.StartsWith("OnTopOfTerrainHand"))
                {
                    s.element = Futile.atlasManager.GetElementWithName("Cosmo" + s.element.name);
                }
            }
            for (int i = 0; i < boxes.Length; i++)
                boxes[i].DrawSprites(sLeaser, rCam, timeStacker, camPos, headPos);

            // Looks up the element only when the frame step changes: frames 0–4 give 1, 5–9 give
            // 2, 10–14 give 3. The "0" texture set in InitSprites is replaced on the first draw.
            if (tail.element.name != "CosmoTailTexture" + (1 + (frame / 5)).ToString())
                tail.element = Futile.atlasManager.GetElementWithName("CosmoTailTexture" + (1 +  (frame / 5)).ToString());
        }

        public void Update()
        {

            if (!playerRef.TryGetTarget(out var self))
                return;


            for (int i = 0; i < boxes.Length; i++)
                boxes[i].Update();

            // Rings are rebuilt only when the player is in a room that neither ring belongs to,
            // and only while EnableSin is on.
            if (self.player.room != null && self.player.room != symbol?.room
                                         && self.player.room != symbol2?.room
                                         && Plugin.options.EnableSin)
            {
                symbol?.Destroy();
                symbol2?.Destroy();

                // These defaults apply when there is no story session or no collect data: an inner
                // ring of 5 and an outer ring of 10.
                var count = 5;
                var count2 = 10;


                if (self.player.room.game.session is StoryGameSession s && s.saveState.deathPersistentSaveData.TryGetCustomValue<CollectData>(Plugin.CollectName, out var result))
                {
                    count2 = 5;

                    count2 += result.data.Count;
                    count2 += Plugin.options.GhostSin ? s.saveState.deathPersistentSaveData.ghostsTalkedTo.Count(i => i.Value > 1) : 0;
                    if (Plugin.options.UnlockedAllToken)
                    {
                        // The all-token unlock replaces the collected count with a fixed 20 before
                        // ghosts are added back.
                        count2 = 20;
                        count2 += Plugin.options.GhostSin ? s.saveState.deathPersistentSaveData.ghostsTalkedTo.Count(i => i.Value > 1) : 0;
                    }
                    // With 3 collected and 2 ghosts, count2 is 10, so only the outer ring appears,
                    // with 10. With 8 collected and no ghosts, count2 is 13, count is max(26 / 5,
                    // 5) = 5, and count2 becomes 8. With the all-token unlock and no ghosts, the
                    // split is 8 and 12.
                    if (count2 > 10)
                    {
                        count = Mathf.Max((count2 * 2) / 5, 5);
                        count2 -= count;
                    }
                    else
                    {
                        count = 0;
                    }
                }
                // Min floors the size input at 5, so small rings keep radii of at least 11 and 13.
                if (count > 0)
                    self.player.room.AddObject(symbol = new Effects.CircleSymbol(self.player.room, self.player, new Vector3(0.1f, 1f, 0.5f).normalized, new Vector2(-2f, 10f), (int)(Min(count) * 2.2f), (int)(Min(count) * 2.6f), count, frontContainer, backContainer));
                // The outer ring sits lower, at y offset 4, when an inner ring exists, and at 10
                // otherwise.
                if (count2 > 0)
                    self.player.room.AddObject(symbol2 = new Effects.CircleSymbol(self.player.room, self.player, new Vector3(-0.2f, 1f, -0.2f).normalized, new Vector2(2f, count > 0 ? 4 : 10), (int)(Min(count2) * 2.6f), (int)(Min(count2) * 3), count2, frontContainer, backContainer));
            }

            frame = (frame + 1) % (3 * 5);
        }

        /// <summary>
        /// Returns count, but never less than 5.
        /// </summary>
        private int Min(int count)
        {
            return Mathf.Max(count, 5);
        }

        public void Show(bool newShow, SaveData data = null, bool isDisable = true)
        {
            for (int i = 0; i < boxes.Length; i++)
            {
                // A box is disabled only when isDisable is set, data is given and that warp slot
                // is empty. The label shows the warp's name, or stays empty for an empty slot.
                // Every box is also deselected.
                boxes[i].Show(newShow, isDisable && data != null && data.warpData[i] == null, data?.warpData[i] == null ? "" : data.warpData[i].name);
                boxes[i].Select(false);
            }
        }

        /// <summary>
        /// An index outside 0–2, such as -1, deselects every box.
        /// </summary>
        public void Select(int selectIndex)
        {
            for (int i = 0; i < boxes.Length; i++)
                boxes[i].Select(i == selectIndex);
        }
        /// <summary>
        /// Holds the container last passed in, which can be null.
        /// </summary>
        public FContainer LastContainer { get; private set; }

        public void AddToContainer(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, FContainer newContatiner)
        {
            if (!playerRef.TryGetTarget(out var self))
                return;

            LastContainer = newContatiner;
            for (int i = 0; i < boxes.Length; i++)
                boxes[i]?.AddToContainer(sLeaser, rCam, newContatiner);
            // Runs only after InitSprites has appended the box sprites. The old containers are
            // emptied and detached before new ones replace them.
            if (sLeaser.sprites.Length > startIndex)
            {
                if (newContatiner == null)
                    newContatiner = rCam.ReturnFContainer("Midground");
                backContainer?.RemoveAllChildren();
                backContainer?.RemoveFromContainer();
                if (frontContainer != null)
                {
                    frontContainer.RemoveAllChildren();
                    frontContainer.RemoveFromContainer();
                }

                frontContainer = new FContainer();
                backContainer = new FContainer();
                newContatiner.AddChild(frontContainer);
                newContatiner.AddChild(backContainer);

                sLeaser.containers = new FContainer[] { backContainer, frontContainer };
                // Puts the back container beneath the front one and the other children of
                // newContatiner.
                backContainer.MoveToBack();
            }
        }
    }

    /// <summary>
    /// Draws one arc-shaped band with a rotated label around a centre point. Show and Select set
    /// its targets, and Update eases showTimer and selectTimer toward them.
    /// </summary>
    public class SelectBox
    {
        public SelectBox(int startIndex, float deg, float rad, float outerRad)
        {
            this.startIndex = startIndex;
            this.deg = deg;
            this.rad = rad;
            this.outerRad = outerRad;
            text = new FLabel(Custom.GetDisplayFont(), "");
        }

        private int startIndex;
        private float deg;
        private float rad;
        private float outerRad;
        private bool isShow;
        private bool isSelect;
        private FLabel text;
        private bool isDisable = false;

        private float showTimer = 0;
        private float selectTimer = 0;

        public void DrawSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam,
                       float timeStacker, Vector2 camPos, Vector2 center)
        {
            // Even vertices trace the inner radius and odd vertices the outer radius.
            var sprite = sLeaser.sprites[startIndex] as TriangleMesh;
            for (int i = 0; i < sprite.vertices.Length; i += 2)
            {
                // across runs from about -1 to 1 across the mesh, so each box spans roughly 50
                // degrees centred on deg.
                float across = ((float)(i / 2) - sprite.vertices.Length / 4) / (sprite.vertices.Length / 4);
                // As showTimer rises from 0 to 1, the angle offset falls from 180 to 0 and the
                // radius grows from 0. The outer edge uses showTimer squared, so it lags and the
                // band twists open. Selection adds 10 to the inner radius and 15 to the outer
                // radius.
                sprite.MoveVertice(i, Custom.DegToVec(Custom.LerpMap(showTimer, 0, 1, 180, 0) + deg + across * 25) * (rad + selectTimer * 10) * showTimer + center - camPos);
                sprite.MoveVertice(i + 1, Custom.DegToVec(Custom.LerpMap(Mathf.Pow(showTimer, 2), 0, 1, 180, 0) + deg + across * 25) * (outerRad + selectTimer * 15) * showTimer + center - camPos);
            }
            // The label sits halfway between the two edge angles and radii; 12.5 is the mean of
            // the 10 and 15 selection offsets.
            var textDeg = Mathf.Lerp(Custom.LerpMap(showTimer, 0, 1, 180, 0), Custom.LerpMap(Mathf.Pow(showTimer, 2), 0, 1, 180, 0), 0.5f) + deg;
            text.SetPosition(Custom.DegToVec(textDeg) * ((outerRad + rad) / 2 + selectTimer * 12.5f) * showTimer + center - camPos);
            text.rotation = textDeg;
            text.scale = showTimer * 0.7f;
            // A fully shown, unselected box has alpha 0.5. Disabling halves that to 0.25, and
            // selecting adds 0.3.
            sprite.alpha = showTimer * 0.5f * (isDisable ? 0.5f : 1) + selectTimer * 0.3f;
            sprite.color = isDisable ? new Color(1f, 0.5f, 0.5f) : Color.white;
            text.alpha = sprite.alpha * 1.5f;
        }

        public void InitiateSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam)
        {
            // A ten-segment band on the plain white element, recoloured and positioned each frame
            // in DrawSprites.
            var sprite = TriangleMesh.MakeLongMesh(10, false, false, "Futile_White");
            sLeaser.sprites[startIndex] = sprite;
        }

        public void AddToContainer(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, FContainer newContatiner)
        {
            if (startIndex < sLeaser.sprites.Length && sLeaser.sprites[startIndex] != null)
            {
                var sprite = sLeaser.sprites[startIndex];
                text.RemoveFromContainer();
                // The band and its label always go on the HUD container, whatever container is
                // passed in.
                rCam.ReturnFContainer("HUD").AddChild(sprite);
                rCam.ReturnFContainer("HUD").AddChild(text);
                if (newContatiner == null)
                    newContatiner = rCam.ReturnFContainer("Midground");
            }
        }

        public void Update()
        {
            // Moves 10% of the remaining gap each update, and selection moves faster at 30%, so
            // both approach their targets without ever quite reaching them.
            showTimer = Mathf.Lerp(showTimer, isShow ? 1 : 0, 0.1f);
            selectTimer = Mathf.Lerp(selectTimer, isSelect ? 1 : 0, 0.3f);
        }

        public void Show(bool newShow, bool disable, string text = "")
        {
            isShow = newShow;
            isDisable = disable;
            this.text.text = text;
        }

        public void Select(bool newSelect) => isSelect = newSelect;
    }
}
