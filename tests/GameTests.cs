using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using Microsoft.Xna.Framework;
using Nez;
using Nez.Sprites;
using Nez.Tiled;
using NezBomber.Library;
using Xunit;

namespace NezBomber
{
    // Hands out numbers in turn, so that spawns, bricks and power-ups come out the same each run
    public class Pattern : Random
    {
        private int _calls;

        /// <summary>
        /// Returns the running call count modulo maxValue, with one counter for every bound. In the
        /// server's shuffle, Next(4)=0, Next(3)=1 and Next(2)=0 turn {0,1,2,3} into {2,3,1,0}; the
        /// brick draws that follow alternate 1,0,1,… from the first Destructables object.
        /// </summary>
        public override int Next(int maxValue) => _calls++ % maxValue;
    }

    // The server stand-in for two players, this test as player 0, then NezBomber joining as player 1 (on tile 1,1)
    public class JoinedGame
    {
        /// <summary>
        /// Has no binder, so the test can read any type the server sends and can also write types
        /// the game's formatter refuses.
        /// </summary>
        public BinaryFormatter formatter = new BinaryFormatter();
        public NetworkStream other;
        public StartLocations startLocations;
        public DrawBricks drawBricks;
        public Entity player;
        public Entity challenger;
        public Vector2 playerSpawn;
        public Vector2 challengerSpawn;
        public List<Vector2> bricks;

        public JoinedGame()
        {
            // Set before Main starts, because Main uses the random for the spawns and bricks right
            // away.
            Server.Program.random = new Pattern();
            // "2" seats two players on the default port 2048. Main loops forever, so the thread is
            // a background one that can't keep the test process alive.
            new Thread(() => Server.Program.Main(new[] { "2" })) { IsBackground = true }.Start();
            NezBomber.serverIP = "127.0.0.1";
            // Retries every 50 ms until the listener accepts.
            while (other == null)
            {
                try { other = new TcpClient(NezBomber.serverIP, NezBomber.port).GetStream(); }
                catch (SocketException) { Thread.Sleep(50); }
            }
            // A read that waits 5 s throws instead of hanging the test run.
            other.ReadTimeout = 5000;
            // The server waits about 300 ms for a greeting; a connection that sends none is seated
            // and gets these three messages in this order. The ClientSetup, with client number 0,
            // is read and dropped.
            startLocations = (StartLocations)formatter.Deserialize(other);
            drawBricks = (DrawBricks)formatter.Deserialize(other);
            formatter.Deserialize(other);

            // Client.Talk takes NezBomber.stream for itself, so it greets before Level1 joins
            new Client().Talk();

            new NezBomber().RunOneFrame();
            // StartGame is only sent once both seats are filled, so it shows that the game joined
            // during its first frame.
            Assert.IsType<StartGame>(formatter.Deserialize(other));
            // These names are the ones Pathfinder parses: the game's own "Player", and
            // "Challenger0" for the test's seat.
            player = Core.scene.entities.First(e => e.name == "Player");
            challenger = Core.scene.entities.First(e => e.name == "Challenger0");
            playerSpawn = player.position;
            challengerSpawn = challenger.position;
            bricks = Core.scene.entities.Where(e => e.name.StartsWith("brick")).Select(e => e.position).ToList();
        }
    }

    public class GameTests : IClassFixture<JoinedGame>
    {
        private JoinedGame _game;

        // Each test starts alive on the spawn, with the first stats and no bombs, fire or power-ups about
        public GameTests(JoinedGame game)
        {
            _game = game;
            // Facts share the fixture and run one after another in any order, so every piece of
            // state a fact can change is put back here.
            NezBomber.isLocalPlayerDead = false;
            NezBomber.localPlayerBombs = 1;
            NezBomber.firePower = 2;
            // Scale is reset because a death sets it to zero.
            _game.player.setPosition(_game.playerSpawn).setScale(Vector2.One);
            _game.challenger.position = _game.challengerSpawn;
            foreach (var tag in new[] { NezBomber.tagBomb, NezBomber.tagExplosion, NezBomber.tagCollectable })
                Core.scene.entities.entitiesWithTag(tag).ForEach(e => e.destroy());
            NezBomber.bombsTicking.Clear();
            NezBomber.burningTiles.Clear();
            NezBomber.collectables.Clear();
            NezBomber.bombPoints.Clear();
            run(0);
            // Gives messages from the previous fact time to arrive, then discards them so
            // receive<T> only sees this fact's traffic.
            Thread.Sleep(50);
            while (_game.other.DataAvailable)
                _game.formatter.Deserialize(_game.other);
        }

        /// <summary>
        /// Tiles are 24 px, so centre(1, 1) is (36, 36).
        /// </summary>
        private static Vector2 centre(int x, int y) => new Vector2(x * 24 + 12, y * 24 + 12);

        /// <summary>
        /// The inverse of centre on whole pixels: (36, 36) gives (1, 1).
        /// </summary>
        private static Point tileOf(Vector2 position) => new Point((int)position.X / 24, (int)position.Y / 24);

        /// <summary>
        /// Advances game time in 0.1 s frames, then runs one frame of zero length that applies
        /// queued entity changes without moving any timer on.
        /// </summary>
        private static void run(double seconds)
        {
            Time.deltaTime = 0.1f;
            for (double time = 0; time < seconds; time += 0.1)
                Core.scene.update();
            Time.deltaTime = 0;
            Core.scene.update();
        }

        // Lets Level1's receiving thread catch up
        private static void until(Func<bool> done)
        {
            // Gives the game's receiving thread up to 300 rounds of 10 ms, about 3 s, updating the
            // scene each round, before failing.
            for (int wait = 0; wait < 300 && !done(); wait++)
            {
                Thread.Sleep(10);
                run(0);
            }
            Assert.True(done());
        }

        /// <summary>
        /// Input.update only runs from Core.Update, which these tests never call, so the fields
        /// stay as set. Clearing after a single update makes exactly one frame see the press.
        /// </summary>
        private static void leftClick(int x, int y)
        {
            Input.mousePosition = centre(x, y);
            Input.leftMouseButtonPressed = true;
            run(0);
            Input.leftMouseButtonPressed = false;
        }

        private static void rightClick()
        {
            Input.rightMouseButtonPressed = true;
            run(0);
            Input.rightMouseButtonPressed = false;
        }

        private static List<Point> tiles(int tag) => Core.scene.entities.entitiesWithTag(tag).Select(e => tileOf(e.position)).ToList();

        /// <summary>
        /// Skips messages of other types, such as positions left over from walking, until a T
        /// arrives; a 5 s silence throws.
        /// </summary>
        private T receive<T>()
        {
            object message;
            do
                message = _game.formatter.Deserialize(_game.other);
            while (!(message is T));
            return (T)message;
        }

        /// <summary>
        /// Sent as client 0 through the server's relay; waits until the game has created one more
        /// bomb entity.
        /// </summary>
        private void bombFromOther(int x, int y)
        {
            int bombs = tiles(NezBomber.tagBomb).Count;
            _game.formatter.Serialize(_game.other, new NewBomb(new Point(x, y), 0));
            until(() => tiles(NezBomber.tagBomb).Count == bombs + 1);
        }

        [Fact]
        public void JoiningBuildsTheServersBricksAndSpawns()
        {
            TiledMap map = Core.content.Load<TiledMap>("Maps/level1");
            TiledObject[] destructables = map.getObjectGroup("Destructables").objects;
            Vector2 spawnOf(int client)
            {
                // Spawn numbers are 0-based but object names are 1-based: spawn 0 is
                // "playerSpawn1". Adding 12 moves from the object's corner to the tile centre.
                TiledObject spawn = map.getObjectGroup("Spawn").objectWithName("playerSpawn" + (_game.startLocations.spawns[client] + 1));
                return new Vector2(spawn.x + 12, spawn.y + 12);
            }

            // Pattern's alternating draws guarantee at least one Destructables object without a
            // brick.
            Assert.Contains(0, _game.drawBricks.bricksToDraw);
            // Bricks are expected in map object order, offset to tile centres, matching the order
            // the scene holds them.
            Assert.Equal(destructables.Where((o, i) => _game.drawBricks.bricksToDraw[i] == 1).Select(o => o.position + new Vector2(12)), _game.bricks);
            // The game is client 1 and the test is client 0, so each spawn is looked up by that
            // number.
            Assert.Equal(spawnOf(1), _game.playerSpawn);
            Assert.Equal(spawnOf(0), _game.challengerSpawn);
        }

        [Fact]
        public void GreetingIsAnsweredWithAResponseAndOnlyMessagesAreRead()
        {
            // obj holds what the game read back after Client.Talk's greeting.
            Assert.IsType<Response>(NezBomber.obj);

            var notAMessage = new MemoryStream();
            _game.formatter.Serialize(notAMessage, new List<int> { 1 });
            notAMessage.Position = 0;
            // bfmt uses MessageBinder, which finds no List type in the library assembly and
            // throws.
            Assert.Throws<SerializationException>(() => NezBomber.bfmt.Deserialize(notAMessage));
        }

        [Fact]
        public void ClickWalksAroundTheBrickToTheTileAndTellsTheServer()
        {
            leftClick(1, 5);    // straight down is the brick on 1,4
            run(4);

            Assert.Equal(centre(1, 5), _game.player.position);
            // The last leg, from column 3 back to column 1, runs leftward, so that is the facing
            // left at the end.
            Assert.Equal(Actor.WalkLeft, NezBomber.walkDirection);
            var sent = new List<Point>();
            // Reads positions until the one at the destination centre, collecting every tile the
            // walk reported on the way.
            for (PlayerPosition position = null; position == null || new Vector2(position.x, position.y) != centre(1, 5);)
            {
                position = receive<PlayerPosition>();
                Assert.Equal(1, position.clientNumber);
                sent.Add(tileOf(new Vector2(position.x, position.y)));
            }
            Assert.Contains(new Point(3, 4), sent);
            Assert.DoesNotContain(new Point(1, 4), sent);
            Assert.DoesNotContain(sent, NezBomber.walls.Contains);
        }

        [Fact]
        public void ClickOnAWallOrABrickMovesNothing()
        {
            leftClick(2, 2);
            run(1);
            leftClick(1, 4);
            run(1);

            // Both clicked tiles are blocked, so findPath never reaches them and the player never
            // leaves the spawn.
            Assert.Equal(_game.playerSpawn, _game.player.position);
        }

        [Fact]
        public void ChallengerWalksThroughThePositionsItsClientSends()
        {
            // Three positions as client 0, each 8 px further left; the relay delivers them to the
            // game's moves queue.
            foreach (var x in new[] { 460, 452, 444 })
                _game.formatter.Serialize(_game.other, new PlayerPosition(0, x, _game.challengerSpawn.Y));
            until(() => _game.challenger.position.X == 444);

            Sprite<Actor> animation = _game.challenger.getComponent<Sprite<Actor>>();
            Assert.True(animation.isPlaying);
            Assert.Equal(Actor.WalkLeft, animation.currentAnimation);
            // follow removes each move it applies, leaving nothing queued.
            Assert.Empty(NezBomber.moves);
        }

        [Fact]
        public void RightClickLaysABombThatTheOthersAreSent()
        {
            rightClick();

            Assert.Equal(new[] { new Point(1, 1) }, tiles(NezBomber.tagBomb));
            Assert.Equal(0, NezBomber.localPlayerBombs);
            NewBomb sent = receive<NewBomb>();
            // The bomb is on the player's spawn tile and carries the game's client number, 1.
            Assert.Equal((1, 1, 1), (sent.x, sent.y, sent.clientNumber));
        }

        [Fact]
        public void NoBombWithoutBombsLeftNorOnTopOfABomb()
        {
            NezBomber.localPlayerBombs = 0;
            rightClick();
            Assert.Empty(tiles(NezBomber.tagBomb));

            NezBomber.localPlayerBombs = 2;
            // The second right click lands on the tile that already has a bomb, so only one bomb
            // is laid and one count spent.
            rightClick();
            rightClick();
            Assert.Single(tiles(NezBomber.tagBomb));
            Assert.Equal(1, NezBomber.localPlayerBombs);
        }

        [Fact]
        public void ReceivedBombExplodesAfterBombTimeAndBurnsOut()
        {
            bombFromOther(9, 1);
            // The fuse lies between 3.8 s and 4.1 s: the bomb is still there at 3.8 s and gone by
            // 4.1 s.
            run(3.8);
            Assert.Single(tiles(NezBomber.tagBomb));

            run(0.3);
            Assert.Empty(tiles(NezBomber.tagBomb));
            // With firePower 2, fire reaches up to two tiles each way from 9,1 and stops where the
            // tile is blocked.
            var fire = new[] { new Point(9, 1), new Point(10, 1), new Point(11, 1), new Point(9, 2), new Point(9, 3), new Point(8, 1), new Point(7, 1) };
            // The sort key X*100+Y makes the comparison independent of order; it stays unique
            // while Y is below 100.
            Assert.Equal(fire.OrderBy(p => p.X * 100 + p.Y), tiles(NezBomber.tagExplosion).OrderBy(p => p.X * 100 + p.Y));

            run(NezBomber.burnTime);
            Assert.Empty(tiles(NezBomber.tagExplosion));
        }

        [Fact]
        public void FireStopsAtWallsAndAtTheFirstBrickItBurns()
        {
            bombFromOther(4, 7);    // pillars above and below, bricks on 5,7 and 6,7
            run(4.1);

            var fire = new[] { new Point(4, 7), new Point(5, 7), new Point(3, 7), new Point(2, 7) };
            Assert.Equal(fire.OrderBy(p => p.X), tiles(NezBomber.tagExplosion).OrderBy(p => p.X));
            // The burnt brick leaves both the blocking set and the scene, while the brick behind
            // it keeps both.
            Assert.DoesNotContain(new Point(5, 7), NezBomber.destructableBricks);
            Assert.Contains(new Point(6, 7), NezBomber.destructableBricks);
            Assert.DoesNotContain(new Point(5, 7), tiles(NezBomber.tagBrick));
            Assert.Contains(new Point(6, 7), tiles(NezBomber.tagBrick));
        }

        [Fact]
        public void FireSetsOffTheBombItReaches()
        {
            // The second bomb is laid 2 s after the first. At 4.1 s only the first bomb's own fuse
            // has run out, so the second must have been set off by that fire; fire on 17,1, two
            // tiles beyond it, shows it exploded.
            bombFromOther(13, 1);
            run(2);
            bombFromOther(15, 1);
            run(2.1);

            Assert.Empty(tiles(NezBomber.tagBomb));
            Assert.Contains(new Point(17, 1), tiles(NezBomber.tagExplosion));
        }

        [Fact]
        public void PlayerInTheFireDiesUnderATombstone()
        {
            // A bomb laid on the player's own tile at 1,1 burns it. Death sets the scale to zero
            // and leaves a tombstone at that tile's centre.
            rightClick();
            run(4.2);

            Assert.True(NezBomber.isLocalPlayerDead);
            Assert.Equal(Vector2.Zero, _game.player.transform.scale);
            Assert.Contains(Core.scene.entities, e => e.name == "Tombstone" && e.position == centre(1, 1));
        }

        [Fact]
        public void BurntBrickLeavesAPowerUpToPickUpOrThatFades()
        {
            NezBomber.random = new Pattern();   // a power-up on each brick: less fire on 7,3, fewer bombs on 7,5
            bombFromOther(7, 4);
            run(4.1);
            Assert.Equal(new[] { new Point(7, 3), new Point(7, 5) }, tiles(NezBomber.tagCollectable));

            run(NezBomber.burnTime);
            leftClick(7, 3);
            run(4);
            // The power-up picked up on 7,3 lowered firePower from 2 to 1.
            Assert.Equal(1, NezBomber.firePower);
            Assert.Equal(new[] { new Point(7, 5) }, tiles(NezBomber.tagCollectable));

            // The power-up left on 7,5 disappears after collectableTime, from the scene and from
            // the collectables list.
            run(NezBomber.collectableTime);
            Assert.Empty(tiles(NezBomber.tagCollectable));
            Assert.Empty(NezBomber.collectables);
        }
    }
}
