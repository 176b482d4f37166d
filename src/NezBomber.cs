/*
 * Runs the game as a Nez Core and holds shared state in static fields: tickers and grid points for
 * bombs, fire, walls, bricks and collectables; player stats with their caps; timing constants; and
 * the TCP connection objects. The constructor sets the window and design resolution, Initialize
 * starts Level1, and Update only defers to Core. Program.Main may overwrite serverIP before the
 * game is created.
 */
using System;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;

// Nez classes
using Nez;
using Nez.Sprites;

// Microsoft classes
using Microsoft.Xna.Framework;
using System.Collections.Generic;
using NezBomber.Library;

namespace NezBomber
{
    public class NezBomber : Core
    {
        Scene.SceneResolutionPolicy policy;
        
        public NezBomber() : base(1008, 1008, false, true, "Nez", "Content")
        {
            policy = Scene.SceneResolutionPolicy.ShowAllPixelPerfect;
            // The 1008-pixel window is exactly twice the 504 design size, so ShowAllPixelPerfect
            // scales by 2 with no border at startup. Resizing the window can change that.
            Scene.setDefaultDesignResolution(504, 504, policy);
            Window.AllowUserResizing = true;
        }

        protected override void Initialize()
        {
            base.Initialize();
            scene = new Level1();
        }

        public static Random random = new Random();

        // Name - Timer - Position
        public static List<Ticker> bombsTicking = new List<Ticker>();
        public static List<Ticker> burningTiles = new List<Ticker>();
        public static List<Ticker> collectables = new List<Ticker>();

        public static List<Point> walls = new List<Point>();
        public static List<Point> destructableBricks = new List<Point>();
        public static List<Point> bombPoints = new List<Point>();

        /// <summary>
        /// Tag values 0 to 4 are distinct, so one int identifies each kind of entity.
        /// </summary>
        public static int tagBrick = 0;
        public static int tagBomb = 1;
        public static int tagExplodingBomb = 2;
        public static int tagCollectable = 3;
        public static int tagExplosion = 4;

        public static Sprite<Actor> localPlayer_Animation;
        public static Sprite<Actor> connectedPlayer_Animation;
        public static Actor walkDirection = Actor.WalkDown;

        /// <summary>
        /// Each stat pairs a starting value with a cap: bombs start at 1 of 5, fire power at 2 of
        /// 5, and speed at 80 of 160.
        /// </summary>
        public static int localPlayerBombs = 1;
        public static int maxLocalPlayerBombs = 5;

        public static int firePower = 2;
        public static int maxFirePower = 5;

        public static int moveSpeed = 80;
        public static int maxMoveSpeed = 160;

        public static bool isLocalPlayerDead = false;

        /// <summary>
        /// These are the countdown lengths in seconds that the comment above the ticker lists
        /// refers to as Timer.
        /// </summary>
        public static double collectableTime = 25; // 25 seconds
        public static double bombTime = 4; // 4 seconds
        public static double burnTime = 2.5;

        // Networking
        public static object obj;
        /// <summary>
        /// Deserialization through this formatter resolves types via MessageBinder.
        /// </summary>
        public static BinaryFormatter bfmt = new BinaryFormatter { Binder = new MessageBinder() };
        public static NetworkStream stream;
        /// <summary>
        /// This is the default server address; Program.Main replaces it with the first command-line
        /// argument if one is given.
        /// </summary>
        public static string serverIP = "203.0.113.10";
        public static int port = 2048;
        public static TcpClient tcpClient = new TcpClient();
        public static ClientSetup clientSetup;
        // Positions
        public static List<PlayerPosition> moves = new List<PlayerPosition>();

        protected override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
        }
    }
}
