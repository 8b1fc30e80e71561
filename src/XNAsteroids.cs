/*
 * Runs an Asteroids-style game on the XNA framework. Each frame, Update advances respawn and level
 * state, reads the keyboard to steer, thrust and fire, resolves ship and projectile hits, wraps
 * the ship, projectiles and asteroids around the screen edges and grows the explosion, then lets
 * base.Update update the registered components. Draw clears the screen, draws the HUD text and
 * star field, and then draws the asteroids, projectiles, ship or explosion through explicit calls,
 * since it does not call base.Draw. The flags starShipDestroyed, animateExplosion and
 * showLevelSwitch, together with remainingLives, are shared by both paths and decide what is
 * updated and drawn. LoadContent must create the ship before the asteroids, because asteroid
 * placement avoids the ship's bounding sphere.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using XNAsteroids.GameObjects.SpaceObjects;

namespace XNAsteroids
{
    public class XNAsteroids : Game
    {
        /// <summary>
        /// Random.Next excludes its upper bound, so starting rocks get radii from 10 to 49. The
        /// minimum also sets the smallest piece a split keeps, and both limits enter the score
        /// formula.
        /// </summary>
        private const int MIN_ASTEROID_RADIUS = 10;
        private const int MAX_ASTEROID_RADIUS = 50;
        private const int INITIAL_ASTEROID_COUNT = 10;
        /// <summary>
        /// Caps the tries in InitializeAsteroids so a wave too large for the screen cannot loop
        /// forever. Such a wave then starts with fewer rocks than asteroidCount.
        /// </summary>
        private const int MAX_ASTEROID_PLACEMENT_ATTEMPTS = 10000;
        private const float DEFAULT_LEVEL_STRING_SHOWTIME = 1.5f;

        /// <summary>
        /// The explosion quad grows from 5 to 30 units at 30 units per second, so it lasts about
        /// 25/30 ≈ 0.83 seconds.
        /// </summary>
        private const float MIN_EXPLOSION_SCALE = 5;
        private const float MAX_EXPLOSION_SCALE = 30;

        /// <summary>
        /// Read from the viewport on every call, so it is only usable once GraphicsDevice exists,
        /// that is, from LoadContent on.
        /// </summary>
        private int ScreenWidth
        {
            get { return GraphicsDevice.Viewport.Width; }
        }

        private int ScreenHeight
        {
            get { return GraphicsDevice.Viewport.Height; }
        }

        private Random random = new Random();
        private BasicEffect basicEffect;
        private BasicEffect explosionBasicEffect;
        private VertexPositionTexture[] explosionModel;
        private SpriteFont smallTextFont;
        private SpriteFont largeTextFont;

        private StarShip starShip;
        private ProjectileCollection projectiles;
        private AsteroidCollection asteroids;
        private StarField starField;

        /// <summary>
        /// starShipDestroyed stays true from a hit until the explosion has finished and the respawn
        /// point is clear. animateExplosion is true only while the explosion grows.
        /// </summary>
        private bool starShipDestroyed, animateExplosion;
        private float explosionScale;

        /// <summary>
        /// While true, the level banner is shown, and the asteroids, projectiles and hints are not
        /// drawn.
        /// </summary>
        private bool showLevelSwitch;

        private TimeSpan remainingLevelShowTime;
        private int remainingLives;
        /// <summary>
        /// The firing cooldown is checked against the wall clock rather than game time, allowing at
        /// most one shot per 150 ms.
        /// </summary>
        private readonly TimeSpan fireFrequency = TimeSpan.FromMilliseconds(150);
        private DateTime lastShoot = DateTime.Now;

        private BoundingBox boundingBox;

        private int asteroidCount;
        private int currentLevel = 1;
        private long score;

        private bool showHints;

        /// <summary>
        /// Debounce for the H and R keys, so one held press does not toggle the hints every frame.
        /// lastHit starts at DateTime's default value, so the first press always passes.
        /// </summary>
        private readonly TimeSpan keyboardMinHitRate = TimeSpan.FromMilliseconds(100);
        private DateTime lastHit;

        /// <summary>
        /// Holds last frame's thrust vector, kept only for the hint overlay. It is zero when Up is
        /// not held.
        /// </summary>
        private Vector3 starshipAccellaration;

        private SpriteBatch spriteBatch;

        private Vector2 liveStringPosition,
                        scoreStringPosition;

        /// <summary>
        /// The GraphicsDeviceManager need not be stored: its constructor registers it with the
        /// game, which then uses it to create the graphics device.
        /// </summary>
        public XNAsteroids()
        {
            new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";
            Window.Title = "XNAsteroids";
        }

        /// <summary>
        /// The collections are added to Components before base.Initialize, which initializes the
        /// registered components and calls LoadContent.
        /// </summary>
        protected override void Initialize()
        {
            projectiles = new ProjectileCollection(this);
            asteroids = new AsteroidCollection(this);

            Components.Add(projectiles);
            Components.Add(asteroids);

            explosionScale = MIN_EXPLOSION_SCALE;
            // The first wave has INITIAL_ASTEROID_COUNT rocks and starts behind the "Level 1"
            // banner.
            asteroidCount = INITIAL_ASTEROID_COUNT;
            remainingLevelShowTime = TimeSpan.FromSeconds(DEFAULT_LEVEL_STRING_SHOWTIME);
            showLevelSwitch = true;

            base.Initialize();
        }

        protected override void LoadContent()
        {
            smallTextFont = Content.Load<SpriteFont>("HUDFont");
            largeTextFont = Content.Load<SpriteFont>("Level");

            // This is set again after every sprite batch pass in DrawText. Triangles wound
            // clockwise on screen are culled.
            GraphicsDevice.RasterizerState = RasterizerState.CullClockwise;

            // Maps x from 0 to width and y from 0 to height onto the screen, with y pointing up
            // and the origin at the bottom left, so one world unit is one pixel.
            basicEffect = new BasicEffect(GraphicsDevice)
            {
                Projection = Matrix.CreateOrthographicOffCenter(0, ScreenWidth, 0, ScreenHeight, 0, -1),
            };

            // Order matters: InitializeAsteroids reads starShip.BoundingSphere, so the ship must
            // exist first.
            InitializeStars();

            InitalizeStarShip();

            InitializeAsteroids();

            var viewPort = GraphicsDevice.Viewport;
            // The wrap region is the viewport rectangle in x and y, with the viewport's depth
            // range in z.
            boundingBox = new BoundingBox(new Vector3(viewPort.X, viewPort.Y, viewPort.MinDepth), new Vector3(viewPort.Width, viewPort.Height, viewPort.MaxDepth));

            spriteBatch = new SpriteBatch(GraphicsDevice);

            InitializeExplosionModelAndTexture();

            // Set here as well as in Reset. The HUD draws one heart per life.
            remainingLives = 5;
        }

        protected override void UnloadContent()
        {

        }

        protected override void Update(GameTime gameTime)
        {
            UpdateGameState(gameTime);

            var keyboardState = Keyboard.GetState();

            if (keyboardState.IsKeyDown(Keys.Escape))
                Exit();

            // R restarts the game only after all lives are lost, and it shares the H key's
            // debounce timer.
            if (keyboardState.IsKeyDown(Keys.R) && (lastHit.Add(keyboardMinHitRate) < DateTime.Now) && remainingLives == 0)
                Reset();

            // With no lives left, the rest of Update is skipped, including base.Update, so the
            // registered components are not updated and only the final score is drawn.
            if (remainingLives == 0)
                return;

            if (keyboardState.IsKeyDown(Keys.H) && (lastHit.Add(keyboardMinHitRate) < DateTime.Now))
            {
                showHints = !showHints;

                lastHit = DateTime.Now;
            }

            // Steering, thrust and firing are ignored while the ship is destroyed.
            if (!starShipDestroyed)
                UpdateStarship(gameTime, keyboardState);

            if (!starShipDestroyed)
            {
                // Both the cooldown and the Space key must pass. lastShoot is only updated when a
                // shot is fired.
                if (fireFrequency < (DateTime.Now - lastShoot) && Keyboard.GetState(PlayerIndex.One).IsKeyDown(Keys.Space))
                {
                    FireProjectile();
                    lastShoot = DateTime.Now;
                }
            }

            // Collisions are resolved before wrapping, so new split pieces are wrapped in the same
            // frame.
            DetectCollisions(gameTime);

            WrapWorld();

            UpdateExplosion(gameTime);

            base.Update(gameTime);
        }

        /// <summary>
        /// base.Draw is not called, so components are drawn only through the explicit calls in
        /// DrawText and DrawGameObjects.
        /// </summary>
        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, Color.Black, 1.0f, 0);

            DrawText(gameTime);

            if (remainingLives > 0)
                DrawGameObjects(gameTime);
        }

        /// <summary>
        /// During a banner, the asteroids, projectiles and hints are hidden. The ship or its
        /// explosion still shows during banners from level 2 on, but not during the "Level 1"
        /// banner.
        /// </summary>
        private void DrawGameObjects(GameTime gameTime)
        {
            if (!showLevelSwitch)
            {
                asteroids.Draw(gameTime);
                projectiles.Draw(gameTime);

                if (showHints)
                    DrawVertices();
            }

            if (currentLevel > 1 || !showLevelSwitch)
            {
                if (!starShipDestroyed)
                    starShip.Draw(gameTime);
                else if (animateExplosion)
                    DrawExplosion();
            }
        }

        private void DrawText(GameTime gameTime)
        {
            // The sprite batch leaves its own render states behind after End, so the clockwise
            // culling that LoadContent sets is set again for the 3D drawing that follows.
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);

            // When no lives are left, only the final score is drawn, centred.
            if (remainingLives > 0)
            {
                if (showLevelSwitch)
                    DrawLevelString();

                if (currentLevel > 1 || !showLevelSwitch)
                {
                    DrawLiveString();
                    DrawScoreString();
                }
            }
            else
            {
                DrawFinalScoreString();
            }
            spriteBatch.End();
            GraphicsDevice.RasterizerState = RasterizerState.CullClockwise;

            starField.Draw(gameTime);
        }

        /// <summary>
        /// Builds one heart glyph per remaining life; for example, 3 lives give "Lives: ♥♥♥".
        /// </summary>
        private void DrawLiveString()
        {
            var renderLives = "";
            for (var i = 0; i < remainingLives; i++)
                renderLives += "♥";

            // Sprite batch coordinates have y pointing down from the top left, unlike the 3D
            // projection, so this position is near the top of the screen.
            liveStringPosition = new Vector2(10, 10);
            spriteBatch.DrawString(smallTextFont, "Lives: " + renderLives, liveStringPosition, Color.White);
        }

        private void DrawLevelString()
        {
            var levelString = string.Format("Level {0}", currentLevel);
            spriteBatch.DrawString(largeTextFont, levelString, CenterStringOnScreen(levelString, largeTextFont), Color.White);
        }

        private void DrawScoreString()
        {
            scoreStringPosition = new Vector2(10, 25);
            spriteBatch.DrawString(smallTextFont, string.Format("Score: {0}", score), scoreStringPosition, Color.White);
        }

        private void DrawFinalScoreString()
        {
            var scoreMessage = string.Format("Score {0}", score);
            spriteBatch.DrawString(largeTextFont, scoreMessage, CenterStringOnScreen(scoreMessage, largeTextFont), Color.White);
        }

        private void DrawExplosion()
        {
            // The model is a unit quad, so the scale is the explosion's width in pixels: 5 at the
            // start and 30 at the end, centred on where the ship was hit.
            explosionBasicEffect.World = Matrix.CreateScale(explosionScale) * Matrix.CreateTranslation(starShip.Position);

            // Additive blending means dark texels of the explosion texture add almost nothing to
            // the image behind them.
            GraphicsDevice.BlendState = BlendState.Additive;

            foreach (var pass in explosionBasicEffect.CurrentTechnique.Passes)
            {
                pass.Apply();
                // A four-vertex triangle strip draws two triangles. The quad is wound
                // counterclockwise with Y up, so it is not removed by the clockwise culling set in
                // LoadContent.
                GraphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleStrip, explosionModel, 0, explosionModel.Length - 2);
            }

            // Restores opaque blending for the rest of the frame.
            GraphicsDevice.BlendState = BlendState.Opaque;
        }

        /// <summary>
        /// Draws the debug overlay toggled by H: each object's collision circle and speed vector,
        /// each asteroid's rotation marker, and the ship's thrust. It works on a clone with vertex
        /// colours turned on, so the shared basicEffect is unchanged, and it disposes the clone
        /// afterwards.
        /// </summary>
        private void DrawVertices()
        {
            var hintEffect = (BasicEffect)basicEffect.Clone();
            hintEffect.VertexColorEnabled = true;

            foreach (var pass in hintEffect.CurrentTechnique.Passes)
            {
                pass.Apply();

                asteroids.ForEach(a =>
                {
                    DrawBoundingSphere(a.BoundingSphere);
                    DrawDirectionAndSpeed(a);
                    DrawRotationSpeed(a);
                });

                projectiles.ForEach(p =>
                {
                    DrawBoundingSphere(p.BoundingSphere);
                    DrawDirectionAndSpeed(p);
                });

                DrawBoundingSphere(starShip.BoundingSphere);
                DrawDirectionAndSpeed(starShip);

                DrawAccelaration();
            }

            hintEffect.Dispose();
        }

        private void DrawBoundingSphere(BoundingSphere boundingSphere)
        {
            // Draws the 18 outline points from GetVertices as single points, not as a connected
            // circle.
            GraphicsDevice.DrawUserPrimitives(PrimitiveType.PointList, GetVertices(boundingSphere).ToArray(), 0, GetVertices(boundingSphere).Count);
        }

        private void DrawDirectionAndSpeed(SpaceObject spaceObject)
        {
            var vpc = new[]
            {
                new VertexPositionColor(spaceObject.Position, Color.Yellow),
                new VertexPositionColor(spaceObject.Position + spaceObject.Speed, Color.Yellow),
            };
            GraphicsDevice.DrawUserPrimitives(PrimitiveType.LineList, vpc, 0, vpc.Length / 2);
        }

        /// <summary>
        /// Draws a red line from the asteroid centre to its rim, rotated by Angle. From that rim
        /// point it draws a tangent of the same length, turned a quarter turn counterclockwise when
        /// RotationDirection &gt; 0 and clockwise otherwise, with y up.
        /// </summary>
        private void DrawRotationSpeed(Asteroid asteroid)
        {
            // The starting direction runs from the world origin towards the asteroid and is scaled
            // to its radius.
            var startPos = Vector3.Normalize(asteroid.Position) * asteroid.Radius;
            var angleCos = (float)Math.Cos(-asteroid.Angle);
            var angleSin = (float)Math.Sin(-asteroid.Angle);
            // This is a rotation by +Angle: x' = x·cos(Angle) − y·sin(Angle) and y' = x·sin(Angle)
            // + y·cos(Angle). For example, (10, 0) at Angle π/2 becomes (0, 10).
            startPos = new Vector3(startPos.X * angleCos + startPos.Y * angleSin, startPos.X * -angleSin + startPos.Y * angleCos, asteroid.Position.Z);

            Vector3 secondPos;
            // (x − y, y + x) adds the counterclockwise quarter-turn vector (−y, x) to the rim
            // offset, and the else branch adds (y, −x), the clockwise one. Both are computed
            // before startPos is moved into world space.
            if (asteroid.RotationDirection > 0)
                secondPos = asteroid.Position + new Vector3(startPos.X - startPos.Y, startPos.Y + startPos.X, asteroid.Position.Z);
            else
                secondPos = asteroid.Position + new Vector3(startPos.X + startPos.Y, startPos.Y - startPos.X, asteroid.Position.Z);
            startPos = asteroid.Position + startPos;

            // LineList takes vertex pairs, so the rim point is repeated to draw two separate
            // segments.
            var vpc = new[]
            {
                new VertexPositionColor(asteroid.Position, Color.Red),
                new VertexPositionColor(startPos, Color.Red),
                new VertexPositionColor(startPos, Color.Red),
                new VertexPositionColor(secondPos, Color.Red),
            };
            GraphicsDevice.DrawUserPrimitives(PrimitiveType.LineList, vpc, 0, vpc.Length / 2);
        }

        private void DrawAccelaration()
        {
            // Thrust is scaled by 25 so it is visible. For example, at 60 fps one frame's thrust
            // is 50/60 ≈ 0.83 and is drawn about 21 pixels long.
            var vpc = new[]
            {
                new VertexPositionColor(starShip.Position, Color.Blue),
                new VertexPositionColor(starShip.Position + starshipAccellaration * 25, Color.Yellow),
            };
            GraphicsDevice.DrawUserPrimitives(PrimitiveType.LineList, vpc, 0, 1);
        }

        /// <summary>
        /// Replaces any previous ship component with a new one at the screen centre, facing up and
        /// at rest. Each game object gets its own clone of basicEffect, so changes one object makes
        /// to its effect do not reach the others.
        /// </summary>
        private void InitalizeStarShip()
        {
            Components.Remove(starShip);

            starShip = new StarShip(this, new Vector3(ScreenWidth * .5f, ScreenHeight * .5f, 0), (BasicEffect)basicEffect.Clone())
            {
                Heading = Vector3.UnitY,
                Speed = Vector3.Zero
            };

            starShip.Initialize();

            Components.Add(starShip);
        }

        private void InitializeStars()
        {
            Components.Remove(starField);

            starField = new StarField(this, (BasicEffect)basicEffect.Clone());

            starField.Initialize();

            Components.Add(starField);
        }

        /// <summary>
        /// Builds a unit quad centred on the origin, in triangle-strip order. Texture v runs from 0
        /// at the top edge (y = +0.5) to 1 at the bottom, so the texture is shown upright.
        /// </summary>
        private void InitializeExplosionModelAndTexture()
        {
            // init model
            explosionModel = new[]
            {
                new VertexPositionTexture(new Vector3(-.5f, .5f, 0), new Vector2(0, 0)),
                new VertexPositionTexture(new Vector3(-.5f, -.5f, 0), new Vector2(0, 1)),
                new VertexPositionTexture(new Vector3(.5f, .5f, 0), new Vector2(1, 0)),
                new VertexPositionTexture(new Vector3(.5f, -.5f, 0), new Vector2(1, 1)),
            };

            // init effect
            explosionBasicEffect = (BasicEffect)basicEffect.Clone();
            // The explosion uses its own clone with texturing on; the texture is loaded once here
            // and reused for every explosion.
            explosionBasicEffect.Texture = Content.Load<Texture2D>("explode");
            explosionBasicEffect.TextureEnabled = true;
        }

        private void InitializeAsteroids()
        {
            asteroids.Clear();

            // This uses rejection sampling: a position that overlaps the ship or an existing rock
            // is discarded and drawn again until asteroidCount rocks are placed, or, when a wave
            // is larger than fits on the screen, until the attempts run out.
            for (var i = 0; asteroids.Count < asteroidCount && i < MAX_ASTEROID_PLACEMENT_ATTEMPTS; i++)
            {
                var radius = random.Next(MIN_ASTEROID_RADIUS, MAX_ASTEROID_RADIUS);

                // Positions cover the whole screen: x and y are integers from 0 to width − 1 and
                // height − 1.
                var position = new Vector3(random.Next(0, ScreenWidth), random.Next(0, ScreenHeight), 0);

                var asteroidSphere = new BoundingSphere(position, radius);
                // Rejected candidates still count as attempts.
                if (starShip.BoundingSphere.Intersects(asteroidSphere) || asteroids.Any(a => a.BoundingSphere.Intersects(asteroidSphere)))
                    continue;

                // Picks a magnitude in [0, 360) with a random sign.
                var angle = (float)(random.NextDouble() * 360) * (random.Next(0, 2) == 0 ? -1 : 1);
                // Each speed component is an integer from −10 to 9, and z is copied from the ship.
                var velocity = new Vector3(random.Next(-10, 10), random.Next(-10, 10), starShip.Position.Z);

                var asteroid = new Asteroid(this, position, radius, (BasicEffect)basicEffect.Clone())
                {
                    Angle = angle,
                    Speed = velocity
                };
                asteroid.Initialize();
                asteroids.Add(asteroid);
            }
        }

        /// <summary>
        /// Starts a new game after the last life; in this class it is only reached from Update when
        /// remainingLives is 0. The ship is moved back to the centre before InitializeAsteroids, so
        /// the new rocks avoid the respawn point. Clearing animateExplosion while starShipDestroyed
        /// is still true lets UpdateGameState respawn the ship on the next frame.
        /// </summary>
        private void Reset()
        {
            starShip.Position = new Vector3(ScreenWidth * .5f, ScreenHeight * .5f, 0);
            starShip.Heading = Vector3.UnitY;
            starShip.Speed = Vector3.Zero;

            asteroidCount = INITIAL_ASTEROID_COUNT;
            score = 0;
            remainingLives = 5;
            currentLevel = 1;

            remainingLevelShowTime = TimeSpan.FromSeconds(DEFAULT_LEVEL_STRING_SHOWTIME);

            InitializeAsteroids();

            showLevelSwitch = true;
            animateExplosion = false;
        }

        /// <summary>
        /// Used on respawn. It keeps the heading the ship had when it was destroyed.
        /// </summary>
        private void ResetStarshipPositionAndSpeed()
        {
            starShip.Position = new Vector3(ScreenWidth * .5f, ScreenHeight * .5f, 0);
            starShip.Speed = Vector3.Zero;
        }

        private void WrapWorld()
        {
            starShip.WorldWrap(boundingBox);
            projectiles.ForEach(projectile => projectile.WorldWrap(boundingBox));
            asteroids.ForEach(asteroid => asteroid.WorldWrap(boundingBox));
        }

        /// <summary>
        /// Growth is time based: at 60 fps one frame adds 30/60 = 0.5, so going from 5 to 30 takes
        /// 50 frames. The clamp makes the final frame land exactly on 30, which also ends the
        /// animation.
        /// </summary>
        private void UpdateExplosion(GameTime gameTime)
        {
            if (animateExplosion)
            {
                explosionScale += MAX_EXPLOSION_SCALE * (float)gameTime.ElapsedGameTime.TotalSeconds;

                if (explosionScale > MAX_EXPLOSION_SCALE)
                    explosionScale = MAX_EXPLOSION_SCALE;

                animateExplosion = explosionScale < MAX_EXPLOSION_SCALE;
            }
        }

        private void UpdateGameState(GameTime gameTime)
        {
            // After the explosion, the ship is parked at the centre every frame and stays
            // destroyed while any asteroid overlaps it, so it reappears only when that spot is
            // clear.
            if (!animateExplosion && starShipDestroyed)
            {
                ResetStarshipPositionAndSpeed();
                starShipDestroyed = asteroids.Any(a => a.BoundingSphere.Intersects(starShip.BoundingSphere));
            }

            // Clearing the last asteroid starts the banner for the next level. Because of the else
            // branch, the countdown begins on the following frame.
            if (asteroids.Count == 0 && !showLevelSwitch)
            {
                currentLevel++;

                remainingLevelShowTime = TimeSpan.FromSeconds(DEFAULT_LEVEL_STRING_SHOWTIME);
                showLevelSwitch = true;
            }
            else if (showLevelSwitch)
            {
                remainingLevelShowTime -= gameTime.ElapsedGameTime;
                showLevelSwitch = remainingLevelShowTime.TotalSeconds > 0;

                // The wave grows only when the banner ends on an empty field, so the first wave,
                // placed in LoadContent, is not enlarged.
                if (!showLevelSwitch && asteroids.Count == 0)
                {
                    // For example, 10 becomes 10 + 13 = 23, then 23 + 31 = 54, since
                    // Convert.ToInt32 rounds 13.3 to 13 and 30.59 to 31.
                    asteroidCount += Convert.ToInt32(asteroidCount * 1.33f);
                    InitializeAsteroids();
                }
            }
        }

        /// <summary>
        /// Thrust adds 50 units per second squared along the heading while Up is held. This method
        /// applies no drag.
        /// </summary>
        private void UpdateStarship(GameTime gameTime, KeyboardState keyboardState)
        {
            var acceleration = 0.0f;
            if (keyboardState.IsKeyDown(Keys.Up))
                acceleration = 50 * (float)gameTime.ElapsedGameTime.TotalSeconds;

            var left = keyboardState.IsKeyDown(Keys.Left);
            // Left wins if both arrows are held. The turning rate is 5 radians per second.
            if (left || keyboardState.IsKeyDown(Keys.Right))
            {
                var angle = (left ? -5 : 5) * (float)gameTime.ElapsedGameTime.TotalSeconds;

                var sin = (float)Math.Sin(angle);
                var cos = (float)Math.Cos(angle);

                // Rotates the heading by −angle, so Left, with its negative angle, turns
                // counterclockwise with y up. A rotation keeps the heading's length, which starts
                // at 1 from Vector3.UnitY.
                starShip.Heading = new Vector3(starShip.Heading.X * cos + starShip.Heading.Y * sin, starShip.Heading.X * -sin + starShip.Heading.Y * cos, starShip.Heading.Z);
            }

            starshipAccellaration = Vector3.Zero;

            if (acceleration > 0)
            {
                starshipAccellaration = starShip.Heading * acceleration;
                var newSpeed = starShip.Speed + starshipAccellaration;

                // Caps the speed at 500; for example, a new speed of length 520 is scaled back to
                // length 500 in the same direction. Comparing squared lengths avoids a square
                // root.
                if (newSpeed.LengthSquared() > 500 * 500)
                {
                    newSpeed.Normalize();
                    newSpeed *= 500;
                }

                starShip.Speed = newSpeed;
            }
        }

        private void FireProjectile()
        {
            // A shot starts at the ship's centre and moves along the heading at the ship's speed
            // magnitude plus 500. For example, it moves at 700 when the ship moves at 200,
            // whatever direction the ship is drifting.
            var projectile = new Projectile(this, starShip.Position, (BasicEffect)basicEffect.Clone())
            {
                Speed = starShip.Heading * (starShip.Speed.Length() + 500)
            };
            projectiles.Add(projectile);
        }

        private Vector2 CenterStringOnScreen(string text, SpriteFont font)
        {
            // Half the measured size is subtracted from the screen centre because DrawString
            // positions text by its top left corner.
            var textSize = font.MeasureString(text) * 0.5f;
            return new Vector2(ScreenWidth * .5f - textSize.X, ScreenHeight * .5f - textSize.Y);
        }

        private void DetectCollisions(GameTime gameTime)
        {
            // A hit is ignored while the ship is already destroyed or exploding, so one collision
            // costs one life.
            if (!starShipDestroyed && !animateExplosion && asteroids.Any(a => a.HitTest(starShip)))
            {
                starShipDestroyed = true;
                animateExplosion = true;
                explosionScale = MIN_EXPLOSION_SCALE;

                remainingLives--;
            }

            // Pairs each projectile with the asteroids it hits. Both ToList calls make the query
            // run now; otherwise it would run lazily while asteroids is being changed below. An
            // asteroid hit by two projectiles in the same frame appears in both entries and is
            // split and scored once per projectile.
            var itemsToRemove = projectiles.Select(projectile => new
            {
                Projectile = projectile,
                Asteroids = asteroids.Where(a => a.HitTest(projectile)).ToList()
            }).Where(arg => arg.Asteroids.Count > 0).ToList();

            // New pieces are added before the hit asteroids are removed, and each piece is
            // initialized after it joins the collection.
            itemsToRemove.ForEach(arg => arg.Asteroids.ForEach(asteroid => SplitAsteroid(asteroid, arg.Projectile, gameTime)
                .ForEach(newAsteroid =>
                {
                    asteroids.Add(newAsteroid);
                    newAsteroid.Initialize();
                })
                ));

            // Removing a hit asteroid removes only the original object; its pieces stay.
            itemsToRemove.ForEach(p =>
            {
                projectiles.Remove(p.Projectile);
                p.Asteroids.ForEach(a => asteroids.Remove(a));
            });
        }

        /// <summary>
        /// Scores the hit and returns the hit asteroid's pieces. The caller adds the pieces and
        /// removes the original.
        /// </summary>
        private IEnumerable<Asteroid> SplitAsteroid(Asteroid asteroid, Projectile projectile, GameTime gameTime)
        {
            // Smaller rocks score more, as 50 − radius + 10: for example, 20 points for radius 40
            // and 50 points for radius 10.
            score += Convert.ToInt32(MAX_ASTEROID_RADIUS - asteroid.Radius + MIN_ASTEROID_RADIUS);

            var projectileRay = new Ray(projectile.Position, Vector3.Normalize(projectile.Speed));
            var awayFromProjectile = Vector3.Normalize(asteroid.Position - projectile.Position);
            // This is the distance the parent covers in one frame, used to push the pieces apart
            // from its centre.
            var delta = asteroid.Speed.Length() * (float)gameTime.ElapsedGameTime.TotalSeconds;
            // The hit rock splits into pieces of 0.66 and 0.33 of its radius, both keeping the
            // parent's speed magnitude. The larger piece is moved one frame's travel away from the
            // projectile and heads back toward it; the smaller one continues along the shot's
            // direction. A piece smaller than the smallest starting rock is not made.
            return new[]
            {
                new Asteroid(this, asteroid.Position + awayFromProjectile * delta, asteroid.Radius * .66f, (BasicEffect)basicEffect.Clone())
                {
                    // With radius 40 the pieces get 26.4 and 13.2, and both are kept. With radius
                    // 20 only the 13.2 piece passes the filter, and below a radius of about 15.2
                    // neither does, so the rock vanishes.
                    Speed = asteroid.Speed.Length() * -awayFromProjectile
                },
                new Asteroid(this, asteroid.Position + projectileRay.Direction * delta, asteroid.Radius * .33f, (BasicEffect)basicEffect.Clone())
                {
                    Speed = asteroid.Speed.Length() * projectileRay.Direction
                }
            }.Where(a => a.Radius >= MIN_ASTEROID_RADIUS);
        }

        /// <summary>
        /// Returns 18 points at 20° steps around the sphere's centre in the XY plane, starting at
        /// angle 0 on the positive x side. For example, a circle of radius 10 at (100, 100) starts
        /// at (110, 100).
        /// </summary>
        private static List<VertexPositionColor> GetVertices(BoundingSphere boundingSphere)
        {
            var vertices = new List<VertexPositionColor>();

            for (var i = 0; i < 360; i += 20)
            {
                var rad = MathHelper.ToRadians(i);
                var v = new Vector3((float)Math.Cos(rad) * boundingSphere.Radius, (float)Math.Sin(rad) * boundingSphere.Radius, 0);

                vertices.Add(new VertexPositionColor(v + boundingSphere.Center, Color.Red));
            }

            return vertices;
        }
    }
}
