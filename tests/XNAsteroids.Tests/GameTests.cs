/*
 * Plays the game through its public frame step and checks its private state after scripted input.
 * xUnit builds a new instance of this class for each test, so every test starts with its own game
 * and its own fixed-seed Random. Parallel runs are turned off because the held keys sit in one
 * static list that all games share. Dispose releases every key before disposing the game, so no
 * key is held into the next test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using XNAsteroids.GameObjects.SpaceObjects;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace XNAsteroids.Tests
{
    // One test a job, through the real game advanced frame by frame. The game's state is read,
    // and a rock placed, through its private fields; keys are held through MonoGame's key list.
    public class GameTests : IDisposable
    {
        private readonly XNAsteroids game = new XNAsteroids();
        /// <summary>
        /// The ship's expected start and respawn point.
        /// </summary>
        private readonly Vector3 centre = new Vector3(400, 240, 0);

        /// <summary>
        /// Set runs before any frame, so the first level is laid out with this Random.
        /// </summary>
        public GameTests()
        {
            // A fixed seed lays out the same rocks on every run; without the check that keeps
            // them clear of the ship, this one would put a rock on it.
            Set("random", new Random(4));
        }

        public void Dispose()
        {
            Hold();
            game.Dispose();
        }

        private T Get<T>(string name)
        {
            // The cast unboxes, so T must be the field's exact type; this is why score is read as
            // long and compared with 0L.
            return (T)typeof(XNAsteroids).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(game);
        }

        private void Set(string name, object value)
        {
            typeof(XNAsteroids).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(game, value);
        }

        private StarShip Ship
        {
            get { return Get<StarShip>("starShip"); }
        }

        private AsteroidCollection Rocks
        {
            get { return Get<AsteroidCollection>("asteroids"); }
        }

        private ProjectileCollection Shots
        {
            get { return Get<ProjectileCollection>("projectiles"); }
        }

        private static void Hold(params Keys[] keys)
        {
            // Clearing and refilling the list replaces the whole held set, so Hold() with no keys
            // releases them all.
            var held = (List<Keys>)typeof(Keyboard).GetField("_keys", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            held.Clear();
            held.AddRange(keys);
        }

        private void Frames(int count)
        {
            // Each call advances the game by one tick.
            for (var i = 0; i < count; i++)
                game.RunOneFrame();
        }

        // Runs until the level banner is off, at most 200 frames.
        private void PassBanner()
        {
            // The i == 0 term runs at least one frame even while the flag is still false, and the
            // 200-frame limit stops a banner that never ends from hanging the test.
            for (var i = 0; i < 200 && (i == 0 || Get<bool>("showLevelSwitch")); i++)
                game.RunOneFrame();
        }

        // Leaves one still rock of the given radius on the field.
        private Asteroid PlaceRock(Vector3 position, float radius)
        {
            // The rock is never added to the game's components, so Initialize is called here to
            // build its outline and set its spin; its Angle is 0, so it spins in the positive
            // direction. Clearing first leaves this rock alone on the field.
            var rock = new Asteroid(game, position, radius, new BasicEffect(game.GraphicsDevice));
            rock.Initialize();
            Rocks.Clear();
            Rocks.Add(rock);
            return rock;
        }

        // Fires a shot and places it 10 units from the centre of a still rock of the given radius.
        private Asteroid Shoot(float radius)
        {
            // Space is held for one frame only, so exactly one shot is fired.
            Hold(Keys.Space);
            Frames(1);
            Hold();
            var rock = PlaceRock(new Vector3(100, 100, 0), radius);
            // At (100, 90) the shot is 10 from the rock's centre, well inside radius plus 2, so
            // the next frame registers the hit.
            Shots.Single().Position = new Vector3(100, 90, 0);
            Frames(1);
            return rock;
        }

        [Fact]
        public void StartShowsTheBannerThenTenRocksClearOfTheShip()
        {
            game.RunOneFrame();
            Assert.True(Get<bool>("showLevelSwitch"));

            PassBanner();

            Assert.False(Get<bool>("showLevelSwitch"));
            Assert.Equal(centre, Ship.Position);
            Assert.Equal(10, Rocks.Count);
            // With seed 4 this holds only if placement keeps rocks away from the ship.
            Assert.DoesNotContain(Rocks, rock => rock.HitTest(Ship));
            Assert.Equal(5, Get<int>("remainingLives"));
            Assert.Equal(0L, Get<long>("score"));
            Assert.Equal(1, Get<int>("currentLevel"));
        }

        [Fact]
        public void UpThrustsUpToTheCapLeftTurnsAndAllWrap()
        {
            PassBanner();
            var rock = PlaceRock(new Vector3(700, 100, 0), 20);

            Hold(Keys.Up);
            Frames(10);
            // The ship starts facing +Y, so thrust adds speed only along Y.
            Assert.True(Ship.Speed.Y > 0);
            Assert.Equal(0, Ship.Speed.X);
            Assert.True(Ship.Position.Y > centre.Y);

            // Up is still held, so one more frame of thrust takes 499.5 past the cap, and the
            // speed is expected to be clamped to 500.
            Ship.Speed = Ship.Heading * 499.5f;
            Frames(1);
            Assert.Equal(500, Ship.Speed.Length(), 2);

            Hold(Keys.Left);
            Frames(5);
            Assert.True(Ship.Heading.X < 0);
            // Turning keeps Heading a unit vector, to three decimals.
            Assert.Equal(1, Ship.Heading.Length(), 3);

            Hold(Keys.Space);
            Frames(1);
            Hold();
            var shot = Shots.Single();
            // Each object is put just past an edge: the shot past Y = 480 wraps to near 1, the
            // ship past X = 0 to near 799, and the rock past Y = 0 to near 479.
            shot.Position = new Vector3(100, 481, 0);
            Ship.Position = new Vector3(-1, 300, 0);
            rock.Position = new Vector3(700, -1, 0);
            var angle = rock.Angle;
            Frames(1);

            Assert.True(rock.Position.Y > 470);
            // The rock's angle changes because the collection's Update spins it while it wraps.
            Assert.NotEqual(angle, rock.Angle);
            Assert.True(shot.Position.Y < 100);
            Assert.True(Ship.Position.X > 700);
        }

        [Fact]
        public void SpaceFiresAlongTheHeadingAtMostEvery150Ms()
        {
            PassBanner();
            var rock = PlaceRock(new Vector3(50, 50, 0), 20);

            Hold(Keys.Space);
            Frames(1);
            var shot = Shots.Single();
            // The first shot flies along the starting heading (0, 1) at 500 units per second.
            Assert.Equal(Vector3.UnitY * 500, shot.Speed);
            Assert.True(Vector3.Distance(centre, shot.Position) < 10);

            // A shot moves once a frame, as far as a rock of its speed.
            rock.Speed = shot.Speed;
            var apart = shot.Position - rock.Position;
            Frames(1);
            // Space is still held, yet no second shot comes in the same short interval.
            Assert.Equal(1, Shots.Count);
            Assert.True(Vector3.Distance(apart, shot.Position - rock.Position) < .01f);

            Thread.Sleep(150);
            Frames(1);
            Assert.Equal(2, Shots.Count);
        }

        [Fact]
        public void AShotSplitsARockAndScoresSixtyLessItsRadius()
        {
            PassBanner();

            // The shot stands on both pieces, and they stay.
            var rock = Shoot(40);
            // 60 - 40 = 20; the hit shot is removed along with the rock.
            Assert.Equal(20L, Get<long>("score"));
            Assert.Equal(0, Shots.Count);
            Assert.DoesNotContain(rock, Rocks);
            // The pieces are about a third and two thirds of 40, rounded to 13.2 and 26.4.
            Assert.Equal(new[] { 13.2f, 26.4f }, Rocks.Select(r => (float)Math.Round(r.Radius, 1)).OrderBy(r => r));

            // Pieces smaller than the smallest starting rock, 10, are not made.
            Thread.Sleep(150);
            Shoot(14);
            // 20 + (60 - 14) = 66; both pieces of a 14 rock would be under 10, so none are left.
            Assert.Equal(66L, Get<long>("score"));
            Assert.Equal(0, Rocks.Count);
        }

        [Fact]
        public void ARockOnTheShipCostsALifeAndTheShipReturnsOnceTheCentreIsClear()
        {
            PassBanner();
            // The rock's centre is 25 from the ship's, under 20 + 12, so the first frame counts as
            // a hit; the sideways speed is there to show it is reset on respawn.
            var rock = PlaceRock(centre + new Vector3(0, 25, 0), 20);
            Ship.Speed = new Vector3(100, 0, 0);

            Frames(1);
            Assert.Equal(4, Get<int>("remainingLives"));
            Assert.True(Get<bool>("animateExplosion"));

            // Runs until the explosion ends, at most 100 frames, after which its scale has reached
            // 30.
            for (var i = 0; i < 100 && Get<bool>("animateExplosion"); i++)
                game.RunOneFrame();
            Assert.Equal(30, Get<float>("explosionScale"));
            Frames(1);
            Assert.True(Get<bool>("starShipDestroyed"));

            // Moving the rock off the centre lets the next frame bring the ship back.
            rock.Position = new Vector3(50, 50, 0);
            Frames(1);
            Assert.False(Get<bool>("starShipDestroyed"));
            Assert.Equal(centre, Ship.Position);
            Assert.Equal(Vector3.Zero, Ship.Speed);
            Assert.Equal(4, Get<int>("remainingLives"));
        }

        [Fact]
        public void AnEmptyFieldBringsLevelTwoWithTwentyThreeRocks()
        {
            PassBanner();
            // An empty field ends the level on the next frame; the new rocks come only after the
            // banner.
            Rocks.Clear();

            Frames(1);
            Assert.Equal(2, Get<int>("currentLevel"));
            Assert.True(Get<bool>("showLevelSwitch"));
            Assert.Equal(0, Rocks.Count);

            PassBanner();
            Assert.Equal(23, Rocks.Count);

            // Level 5 asks for 294 rocks, more than fit: as many as fit come.
            Set("asteroidCount", 294);
            // Invoked on a background task with a 10-second limit, so a placement that never
            // finishes fails the test instead of hanging it.
            var placing = Task.Run(() => typeof(XNAsteroids).GetMethod("InitializeAsteroids", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(game, null));
            Assert.True(placing.Wait(TimeSpan.FromSeconds(10)));
            Assert.InRange(Rocks.Count, 100, 293);
        }

        [Fact]
        public void AtNoLivesLeftAllStandsStillAndRRestarts()
        {
            PassBanner();
            Set("currentLevel", 3);
            Set("asteroidCount", 54);
            Set("remainingLives", 1);
            Set("score", 100L);
            // The only rock sits on the ship and is moving, so the frozen position after the last
            // life is lost can be checked.
            var rock = PlaceRock(centre, 20);
            rock.Speed = Vector3.One;

            Frames(1);
            Assert.Equal(0, Get<int>("remainingLives"));
            var position = rock.Position;
            Frames(2);
            Assert.Equal(position, rock.Position);

            // R restarts from level 1 with 5 lives, a score of 0 and 10 rocks, whatever level was
            // reached.
            Hold(Keys.R);
            Frames(1);
            Assert.Equal(1, Get<int>("currentLevel"));
            Assert.Equal(5, Get<int>("remainingLives"));
            Assert.Equal(0L, Get<long>("score"));
            Assert.Equal(10, Rocks.Count);
        }

        [Fact]
        public void HTurnsTheHintsOnAndOff()
        {
            PassBanner();

            Hold(Keys.H);
            Frames(1);
            Assert.True(Get<bool>("showHints"));
            // The key is released for two frames and the test waits 100 ms before pressing again,
            // so the second press counts as a new toggle.
            Hold();
            Frames(2);

            Thread.Sleep(100);
            Hold(Keys.H);
            Frames(1);
            Assert.False(Get<bool>("showHints"));
        }

        [Fact]
        public void EscapeEndsTheGame()
        {
            var exiting = false;
            // Exiting is raised when the game exits, which Escape is expected to trigger within
            // one frame.
            game.Exiting += (sender, args) => exiting = true;

            Hold(Keys.Escape);
            game.RunOneFrame();

            Assert.True(exiting);
        }
    }
}
