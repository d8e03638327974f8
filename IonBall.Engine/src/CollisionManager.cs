/*
 * Turns movement events into collision results: balls are tested against the play area edges, an
 * optional energy bar line and the registered colliders, while mutators and projectiles are tested
 * against platforms and bosses. Initialise must run before AddCollider or any move event, because
 * it creates the collider list and subscribes the two handlers that UnhookEvents later detaches.
 * Ball hits go out through EventManager.OnBallCollided, after a ball that hit a collision circle
 * is pushed back outside it. Composite parts and circle colliders use circle distance tests;
 * everything else uses a bounding rectangle overlap refined by per-pixel masks. The collider list
 * and the reusable intersection rectangle are static state shared by every check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace IonBall.Engine
{
    /// <summary>
    /// This class manages collision testing for all objects in the game
    /// </summary>
    internal static class CollisionManager
    {
        #region Fields

        /// <summary>
        /// When set, a ball at or below EnergyBarPosition is tested against the bar band before any
        /// collider test.
        /// </summary>
        internal static bool EnergyBar = false;
        /// <summary>
        /// Y coordinate of the top of the energy bar band; the band is one ball cell height tall.
        /// </summary>
        internal static int EnergyBarPosition = 0;

        /// <summary>
        /// Registered objects to test against; null until Initialise runs, and AddCollider keeps it
        /// free of duplicates.
        /// </summary>
        static List<IBObject> m_Colliders;

        // This variable is returned as an out parameter from method Intersects
        static Rectangle m_IntersectionRectangle;

        #endregion

        #region Private methods

        /// <summary>
        /// Checks run in priority order (left, right, top, energy bar, then colliders), so each
        /// move yields at most one edge event, and only a ball inside the play area reaches the
        /// collider tests.
        /// </summary>
        static void EventManager_BallMoved(object sender, EventManager.BallEventArgs e)
        {
            // The sender is expected to be the ball that moved.
            IBBall ball = e.Sender as IBBall;
            // Side edges fire only while velocity still points outward, so a ball already heading
            // back in is not reported again; X is tested before Y, so a corner exit counts as a
            // side hit.
            if (ball.Position.X < IBGlobal.PlayArea.Left && ball.Velocity.X < 0)
            {
                // Here the position is left of Left, so the ternary yields edge code 0.
                EventManager.OnBallCollided(new EventManager.BallCollisionEventArgs(ball, true, false,
                    null, (ball.Position.X < IBGlobal.PlayArea.Left) ? 0 : 2));
            }
            else if (ball.Position.X > IBGlobal.PlayArea.Right && ball.Velocity.X > 0)
            {
                // Position is right of Right, so the ternary always yields 2 here.
                EventManager.OnBallCollided(new EventManager.BallCollisionEventArgs(ball, true, false,
                    null, (ball.Position.X < IBGlobal.PlayArea.Left)? 0 : 2));
            }
            else if (ball.Position.Y < IBGlobal.PlayArea.Top)
            {
                // The top edge has no velocity test, so it is reported on every move while the
                // ball stays above Top.
                EventManager.OnBallCollided(new EventManager.BallCollisionEventArgs(ball, false, true, null, 1));
            }
            else if (EnergyBar && ball.Position.Y >= EnergyBarPosition)
            {
                // Check for overlap of ball with the energy bar
                if (ball.Position.Y < EnergyBarPosition + ball.ObjectInfo.CellHeight)
                    EventManager.OnBallCollided(new EventManager.BallCollisionEventArgs(ball, false, true, null, 3));
                else
                    RunBallCollisionTests(ball, e.XVector);
            }
            else
                RunBallCollisionTests(ball, e.XVector);
        }

        /// <summary>
        /// Dispatches on runtime type; any other moving object is ignored.
        /// </summary>
        static void EventManager_ObjectMoved(object sender, EventManager.IBEventArgs e)
        {
            if (e.Sender is IBMutator)
                RunMutatorCollisionTest(e.Sender as IBMutator);
            else if (e.Sender is IBProjectile)
                RunProjectileCollisionTest(e.Sender as IBProjectile);
        }

        /// <summary>
        /// Every active collider that is neither a mutator nor a projectile is tested and each hit
        /// raises its own event, so one move can report several objects. The caller's axis flag
        /// sets the X flag and its negation the Y flag. The IComposite test comes first, so a
        /// composite that also implements ICircleCollider is tested by its part circles.
        /// </summary>
        static void RunBallCollisionTests(IBObject colliderA, bool xCollision)
        {
            for (int i = 0; i < m_Colliders.Count; i++)
            {
                IBObject colliderB = m_Colliders[i];
                if (colliderB.Active && !(colliderB is IBMutator) && !(colliderB is IBProjectile))
                {
                    if (colliderB is IComposite)
                    {
                        IComposite colliderBIComposite = colliderB as IComposite;

                        int circleIndexComposite;
                        // Returns -1 when no part circle overlaps the ball; circleIndexComposite
                        // is only meaningful otherwise.
                        int partIndex = CheckCompositeCollision(colliderA, colliderB, out circleIndexComposite);

                        if (partIndex > -1)
                        {
                            CompositeObjectPartData partData = colliderBIComposite.PartDatasList[partIndex];
                            CollisionCircle circle = colliderBIComposite.PartDatasList[partIndex].CollisionCircles[circleIndexComposite];

                            // The part's own Position is the base for the circle offset, matching
                            // the base used in CheckCompositeCollision.
                            RepositionBallFromCollisionCircle(partData.Position, colliderA, circle);
                            EventManager.OnBallCollided(new EventManager.BallCollisionEventArgs(colliderA, xCollision, !xCollision, colliderB, -1, partIndex));
                        }
                    }
                    else if (colliderB is ICircleCollider)
                    {
                        int circleIndex;
                        ICircleCollider circleColliderB = colliderB as ICircleCollider;

                        if (CheckCircleCollision(colliderA, circleColliderB, out circleIndex))
                        {
                            CollisionCircle circle = circleColliderB.CollisionCircles[circleIndex];
                            RepositionBallFromCollisionCircle(colliderB.Position, colliderA, circle);
                            EventManager.OnBallCollided(new EventManager.BallCollisionEventArgs(colliderA, xCollision, !xCollision, colliderB));
                        }
                    }
                    else if (CheckCollision(colliderA, colliderB))
                    {
                        EventManager.OnBallCollided(new EventManager.BallCollisionEventArgs(colliderA, xCollision, !xCollision, colliderB));
                    }
                }
            }
        }

        /// <summary>
        /// Places the ball on the line from the circle centre through the ball, at radius + 1 +
        /// half the ball width, so it no longer overlaps the circle. Atan2 gives the ball-to-circle
        /// angle and subtracting Pi turns it around. Example: circle centre (100,100), radius 10,
        /// ball at (110,100), CellWidth 16: direction (-10,0), angle Pi - Pi = 0, new position (100
        /// + 10 + 1 + 8, 100) = (119,100). CellWidth / 2 is integer division, so a width of 15 adds
        /// 7.
        /// </summary>
        static void RepositionBallFromCollisionCircle(Vector2 objectPosition, IBObject ball, CollisionCircle circle)
        {
            Vector2 circlePos = objectPosition + circle.Offset;
            Vector2 direction = circlePos - ball.Position;

            float angle = (float)Math.Atan2(direction.Y, direction.X) - MathHelper.Pi;
            ball.Position = new Vector2((circlePos.X + (float)Math.Cos(angle) * (circle.Radius + 1f + (ball.ObjectInfo.CellWidth / 2))),
                                        (circlePos.Y + (float)Math.Sin(angle) * (circle.Radius + 1f + (ball.ObjectInfo.CellWidth / 2))));
        }

        /// <summary>
        /// Only platforms are tested, whether active or not; the first pixel overlap raises one
        /// MutatorCaught event and stops the scan.
        /// </summary>
        static void RunMutatorCollisionTest(IBMutator mutator)
        {
            for (int i = 0; i < m_Colliders.Count; i++)
            {
                if (m_Colliders[i] is IBPlatform)
                {
                    if (CheckCollision(mutator, m_Colliders[i]))
                    {
                        EventManager.OnMutatorCaught(new EventManager.IBEventArgs(mutator));
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Projectiles without collision circles use the pixel test, and only spider web bullets
        /// and death blossoms react. Projectiles with circles use circle tests and stop at the
        /// first platform hit. Bosses react only to a green ball that has already bounced.
        /// </summary>
        static void RunProjectileCollisionTest(IBProjectile projectile)
        {
            for (int i = 0; i < m_Colliders.Count; i++)
            {
                if (m_Colliders[i] is IBPlatform)
                {
                    IBPlatform platform = m_Colliders[i] as IBPlatform;
                    // A null list selects the pixel path; an empty non-null list takes the circle
                    // path, where the loops never run and no hit is found.
                    if (projectile.CollisionCircles == null)
                    {
                        // This path has no return, so after a reset the scan continues over the
                        // remaining colliders.
                        if (CheckCollision(projectile, m_Colliders[i]))
                        {
                            // If this is a spider web bullet then freeze platform for a few
                            // seconds and reset bullet for reuse.
                            // Otherwise, if this is a death blossom then just reset the
                            // bullet for reuse without freezing the platform.
                            if (projectile.ProjectileType == ProjectileType.SpiderWebBullet)
                            {
                                platform.Frozen = true;
                                projectile.Reset(false);
                            }
                            else if (projectile.ProjectileType == ProjectileType.DeathBlossom)
                            {
                                EventManager.OnProjectileDestroyedPlatform(new EventManager.IBEventArgs(projectile));
                                projectile.Reset(false);
                            }
                        }
                    }
                    else
                    {
                        int circleIndex;
                        // circleIndex receives the platform circle's index but is not read
                        // afterwards.
                        if (CheckProjectileCircleCollision(projectile, platform, out circleIndex))
                        {
                            // A green ball is reflected rather than reset, so it stays in play and
                            // is the only kind that can go on to hit a boss.
                            if (projectile.ProjectileType == ProjectileType.GreenBall)
                            {
                                projectile.ReflectFromPlatform(platform);
                            }
                            else
                            {
                                // While the platform has shields, the hit goes to Hit; at zero
                                // shields the destroyed event fires instead. Either way the
                                // projectile is reset.
                                if (platform.Shields > 0)
                                {
                                    platform.Hit();
                                }
                                else
                                {
                                    EventManager.OnProjectileDestroyedPlatform(new EventManager.IBEventArgs(projectile));
                                }
                                projectile.Reset(false);
                            }
                            return;
                        }
                    }
                }
                else if (m_Colliders[i] is IBBoss)
                {
                    // Other projectile types, and green balls that have not bounced, pass through
                    // the boss without any effect.
                    if (projectile.ProjectileType == ProjectileType.GreenBall && projectile.HasBounced)
                    {
                        // Returns the index of the first boss part whose circles overlap a
                        // projectile circle, or -1.
                        int partIndex = CheckProjectileCompositeCircleCollision(projectile, m_Colliders[i] as IComposite);

                        if (partIndex > -1)
                        {
                            IBBoss boss = m_Colliders[i] as IBBoss;

                            // A shielded part absorbs the hit with only a sound, but the
                            // projectile is still reset below.
                            if (!boss.PartDatasList[partIndex].Shielded)
                                boss.Hit(projectile.Position);
                            else
                                EventManager.OnPlaySound(new EventManager.PlaySoundEventArgs("MetallicHit"));

                            projectile.Reset(false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Treats colliderA as a circle of radius CellWidth / 2 (integer division) and compares
        /// squared distance with the squared sum of radii, which avoids a square root. The strict
        /// &lt; means just touching is not a hit. Example: half width 8, radius 10, centres 17
        /// apart: 289 &lt; 324 is a hit. The first circle in list order wins, and circleIndex stays
        /// 0 when nothing is hit, so callers must check the return value.
        /// </summary>
        static bool CheckCircleCollision(IBObject colliderA, ICircleCollider circleCollider, out int circleIndex)
        {
            bool collisionOccurred = false;
            circleIndex = 0;
            float halfColliderACellWidth = colliderA.ObjectInfo.CellWidth / 2;

            for (int i = 0; i < circleCollider.CollisionCircles.Count; i++)
            {
                if (Vector2.DistanceSquared(colliderA.Position, circleCollider.Position + circleCollider.CollisionCircles[i].Offset) <
                    (halfColliderACellWidth + circleCollider.CollisionCircles[i].Radius) *
                    (halfColliderACellWidth + circleCollider.CollisionCircles[i].Radius))
                {
                    collisionOccurred = true;
                    circleIndex = i;
                    break;
                }
            }

            return collisionOccurred;
        }

        /// <summary>
        /// Tests every projectile circle against every collider circle and stops at the first
        /// overlapping pair; circleIndex is the collider's circle index j, not the projectile's.
        /// </summary>
        static bool CheckProjectileCircleCollision(IBProjectile projectile, ICircleCollider circleCollider, out int circleIndex)
        {
            bool collisionOccurred = false;
            circleIndex = 0;

            for (int i = 0; i < projectile.CollisionCircles.Count; i++)
            {
                for (int j = 0; j < circleCollider.CollisionCircles.Count; j++)
                {
                    if (Vector2.DistanceSquared(
                                            projectile.Position + projectile.CollisionCircles[i].Offset, 
                                            circleCollider.Position + circleCollider.CollisionCircles[j].Offset) <
                        (projectile.CollisionCircles[i].Radius + circleCollider.CollisionCircles[j].Radius) *
                        (projectile.CollisionCircles[i].Radius + circleCollider.CollisionCircles[j].Radius))
                    {
                        collisionOccurred = true;
                        circleIndex = j;
                        break;
                    }
                }

                if (collisionOccurred)
                    break;
            }

            return collisionOccurred;
        }

        /// <summary>
        /// Same pairwise squared-distance test over every circle of every part; only the part index
        /// is reported, and -1 means no overlap.
        /// </summary>
        static int CheckProjectileCompositeCircleCollision(IBProjectile projectile, IComposite composite)
        {
            bool collisionOccurred = false;
            int collidedPartIndex = -1;

            for (int i = 0; i < projectile.CollisionCircles.Count; i++)
            {
                for (int j = 0; j < composite.PartDatasList.Count; j++)
                {
                    CompositeObjectPartData partData = composite.PartDatasList[j];

                    for (int k = 0; k < partData.CollisionCircles.Count; k++)
                    {
                        if (Vector2.DistanceSquared(
                                                projectile.Position + projectile.CollisionCircles[i].Offset,
                                                partData.Position + partData.CollisionCircles[k].Offset) <
                            (projectile.CollisionCircles[i].Radius + partData.CollisionCircles[k].Radius) *
                            (projectile.CollisionCircles[i].Radius + partData.CollisionCircles[k].Radius))
                        {
                            collidedPartIndex = j;
                            collisionOccurred = true;
                            break;
                        }
                    }

                    if (collisionOccurred)
                        break;
                }

                if (collisionOccurred)
                    break;
            }

            return collidedPartIndex;
        }

        /// <summary>
        /// The break leaves only the circle loop while the part loop keeps going, so when several
        /// parts overlap, the last overlapping part and its first overlapping circle are returned.
        /// Part circle centres are partData.Position plus each offset.
        /// </summary>
        static int CheckCompositeCollision(IBObject colliderA, IBObject colliderB, out int circleIndex)
        {
            int partIndex = -1;
            circleIndex = 0;
            IComposite colliderBIComposite = colliderB as IComposite;

            for (int i = 0; i < colliderBIComposite.PartDatasList.Count; i++)
            {
                CompositeObjectPartData partData = colliderBIComposite.PartDatasList[i];
                float halfColliderACellWidth = colliderA.ObjectInfo.CellWidth / 2;

                for (int j = 0; j < partData.CollisionCircles.Count; j++)
                {
                    if (Vector2.DistanceSquared(colliderA.Position, partData.Position + partData.CollisionCircles[j].Offset) <
                        (halfColliderACellWidth + partData.CollisionCircles[j].Radius) *
                        (halfColliderACellWidth + partData.CollisionCircles[j].Radius))
                    {
                        circleIndex = j;
                        partIndex = i;
                        break;
                    }
                }
            }

            return partIndex;
        }

        /// <summary>
        /// A cheap rectangle test runs first, and the per-pixel mask comparison runs only on the
        /// overlap area.
        /// </summary>
        static bool CheckCollision(IBObject colliderA, IBObject colliderB)
        {
            bool intersectionFound = false;

            // Get each object's frame bounding rectangle
            Rectangle colliderARectangle = GetBoundingRectangle(colliderA, colliderA.Position.X, colliderA.Position.Y);
            Rectangle colliderBRectangle = GetBoundingRectangle(colliderB, colliderB.Position.X, colliderB.Position.Y);

            // m_IntersectionRectangle will contain the dimensions of the intersection rectangle.
            // If the bounding rectangles don't intersect then m_IntersectionRectangle will be undefined
            // so we need to check for this before trying to use it.
            if (Intersects(colliderARectangle, colliderBRectangle, ref m_IntersectionRectangle))
            {
                // Convert object bound intersection coordinates to coordinates on our respective object frames
                Rectangle colliderAFrameCollision = GetFrameCollisionRectangle(colliderA, m_IntersectionRectangle, colliderARectangle);
                Rectangle colliderBFrameCollision = GetFrameCollisionRectangle(colliderB, m_IntersectionRectangle, colliderBRectangle);
                if (PixelsCollide(colliderA, colliderAFrameCollision, colliderB, colliderBFrameCollision))
                    intersectionFound = true;
            }

            return intersectionFound;
        }

        /// <summary>
        /// Converts a world-space overlap into the collider's frame pixel coordinates: subtract the
        /// world bounds' top-left, then add the Bounds offset inside the frame. Example: overlap
        /// Left 130, world bounds Left 120, Bounds.Left 4: frame X 14.
        /// </summary>
        static Rectangle GetFrameCollisionRectangle(IBObject collider,
                                                    Rectangle collisionRectangle,
                                                    Rectangle objectBounds)
        {
            return new Rectangle()
            {
                X = collisionRectangle.Left - objectBounds.Left + collider.ObjectInfo.Bounds.Left,
                Y = collisionRectangle.Top - objectBounds.Top + collider.ObjectInfo.Bounds.Top,
                Width = collisionRectangle.Width,
                Height = collisionRectangle.Height
            };
        }

        /// <summary>
        /// Same conversion for a composite part, but with no Bounds offset, so the result is
        /// relative to the part rectangle's top-left.
        /// </summary>
        static Rectangle GetCompositeFrameCollisionRectangle(Rectangle collisionRectangle,
                                                             Rectangle objectBounds)
        {
            return new Rectangle()
            {
                X = collisionRectangle.Left - objectBounds.Left,
                Y = collisionRectangle.Top - objectBounds.Top,
                Width = collisionRectangle.Width,
                Height = collisionRectangle.Height
            };
        }

        /// <summary>
        /// Position minus Origin is the frame's top-left in world space, and the Bounds offset
        /// moves it to the bounded area. Example: position (200,300), Origin (16,16), Bounds Left
        /// 4, Top 2, Right 28, Bottom 30 gives X 188, Y 286, width 24, height 28. The int cast
        /// truncates toward zero.
        /// </summary>
        static Rectangle GetBoundingRectangle(IBObject collider, float x, float y)
        {
            Rectangle rectangle = new Rectangle();
            rectangle.X = collider.ObjectInfo.Bounds.Left + (int)(x - collider.ObjectInfo.Origin.X);
            rectangle.Y = collider.ObjectInfo.Bounds.Top + (int)(y - collider.ObjectInfo.Origin.Y);
            rectangle.Width = collider.ObjectInfo.Bounds.Right - collider.ObjectInfo.Bounds.Left;
            rectangle.Height = collider.ObjectInfo.Bounds.Bottom - collider.ObjectInfo.Bounds.Top;

            return rectangle;
        }

        /// <summary>
        /// The part rectangle's top-left is its Position minus its Handle, and its size is Size
        /// truncated to int.
        /// </summary>
        static Rectangle GetCompositeBoundingRectangle(CompositeObjectPartData data)
        {
            Rectangle rectangle = new Rectangle();
            rectangle.X = (int)(data.Position.X - data.Handle.X);
            rectangle.Y = (int)(data.Position.Y - data.Handle.Y);
            rectangle.Width = (int)data.Size.X;
            rectangle.Height = (int)data.Size.Y;
            
            return rectangle;
        }

        // Returns true if rectangles intersect, else returns false.
        static bool Intersects(Rectangle rectangleA,
                               Rectangle rectangleB,
                               ref Rectangle intersectionRectangle)
        {
            // Strict comparisons mean rectangles that only share an edge do not intersect.
            bool intersects = rectangleA.Right > rectangleB.Left &&
                              rectangleA.Left < rectangleB.Right &&
                              rectangleA.Bottom > rectangleB.Top &&
                              rectangleA.Top < rectangleB.Bottom;
            
            if (intersects)
            {
                // The overlap is the larger left and top and the smaller right and bottom.
                // Example: A (0,0,10,10) and B (5,5,10,10) give X 5, Y 5, width 5, height 5.
                intersectionRectangle.X = rectangleA.Left < rectangleB.Left ? rectangleB.Left : rectangleA.Left;
                intersectionRectangle.Y = rectangleA.Top < rectangleB.Top ? rectangleB.Top : rectangleA.Top;
                float right = rectangleA.Right < rectangleB.Right ? rectangleA.Right : rectangleB.Right;
                float bottom = rectangleA.Bottom < rectangleB.Bottom ? rectangleA.Bottom : rectangleB.Bottom;
                intersectionRectangle.Width = (int)(right - intersectionRectangle.Left);
                intersectionRectangle.Height = (int)(bottom - intersectionRectangle.Top);
            }

            return intersects;
        }

        // This method returns true if there is an overlap (collision) between the two object frames
        static bool PixelsCollide(IBObject colliderA, Rectangle collisionAreaA, IBObject colliderB, Rectangle collisionAreaB)
        {
            // Walks the overlap in both frames in lockstep; both areas come from the same
            // intersection, so they have the same size. Masks are row-major per animation frame,
            // indexed by x + y * CellWidth and selected by the current AnimFrame. The first pixel
            // set in both masks ends the search.
            for (int i = 0; i < collisionAreaA.Width; i++)
            {
                int xA = i + collisionAreaA.Left;
                int xB = i + collisionAreaB.Left;
                for (int j = 0; j < collisionAreaA.Height; j++)
                {
                    int yA = j + collisionAreaA.Top;
                    int yB = j + collisionAreaB.Top;
                    int pixelIndexA = xA + yA * colliderA.ObjectInfo.CellWidth;
                    int pixelIndexB = xB + yB * colliderB.ObjectInfo.CellWidth;
                    if (colliderA.ObjectInfo.PixelData[colliderA.AnimFrame][pixelIndexA])
                    {
                        if (colliderB.ObjectInfo.PixelData[colliderB.AnimFrame][pixelIndexB])
                            return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Same lockstep walk, but B's mask is the part's single PixelData, whose rows are Size.X
        /// pixels wide.
        /// </summary>
        static bool CompositePixelsCollide(IBObject colliderA, Rectangle collisionAreaA, IBObject colliderB, Rectangle collisionAreaB, int partIndex)
        {
            IComposite colliderBIComposite = colliderB as IComposite;

            for (int i = 0; i < collisionAreaA.Width; i++)
            {
                int xA = i + collisionAreaA.Left;
                int xB = i + collisionAreaB.Left;
                for (int j = 0; j < collisionAreaA.Height; j++)
                {
                    int yA = j + collisionAreaA.Top;
                    int yB = j + collisionAreaB.Top;
                    int pixelIndexA = xA + yA * colliderA.ObjectInfo.CellWidth;
                    int pixelIndexB = xB + yB * (int)colliderBIComposite.PartDatasList[partIndex].Size.X;
                    if (colliderA.ObjectInfo.PixelData[colliderA.AnimFrame][pixelIndexA] &&
                        colliderBIComposite.PartDatasList[partIndex].PixelData[pixelIndexB])
                        return true;
                }
            }

            return false;
        }
        
        #endregion
        
        #region Public methods

        /// <summary>
        /// Each call adds another subscription to both events and replaces the collider list, so
        /// repeated calls should be paired with UnhookEvents.
        /// </summary>
        public static void Initialise()
        {
            // Subscribe to needed events
            EventManager.BallMoved += new EventHandler<EventManager.BallEventArgs>(EventManager_BallMoved);
            EventManager.ObjectMoved += new EventHandler<EventManager.IBEventArgs>(EventManager_ObjectMoved);

            // Initialise collider list
            m_Colliders = new List<IBObject>();

            // Initialise declared collider rectangles
            m_IntersectionRectangle = new Rectangle();
        }

        /// <summary>
        /// Contains uses the objects' equality, so adding the same collider twice leaves a single
        /// entry.
        /// </summary>
        public static void AddCollider(IBObject collider)
        {
            if (!m_Colliders.Contains(collider))
                m_Colliders.Add(collider);
        }

        /// <summary>
        /// Removes one subscription to each event; the collider list is left as it is.
        /// </summary>
        public static void UnhookEvents()
        {
            EventManager.BallMoved -= EventManager_BallMoved;
            EventManager.ObjectMoved -= EventManager_ObjectMoved;
        }

        #endregion
    }
}
