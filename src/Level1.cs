/*
 * Runs one networked bomb-laying match on a Tiled map: initialize loads the art, map and sounds,
 * records wall tiles, connects to the server over TCP and blocks until the server's start message
 * arrives, then places bricks and players from the server's data. A background thread then reads
 * server messages: new bombs become entities and timers, and player positions are queued in
 * NezBomber.moves. Each frame, update holds the same lock while it checks the local player against
 * fire and collectables, places and sends bombs, and counts down the bomb, fire and collectable
 * timers. Timers find their entity by name, so each timer and its entity must be given the same
 * name.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using Nez;
using Nez.Sprites;
using Nez.Textures;
using Nez.Tiled;
using NezBomber.Library;

namespace NezBomber
{
    /// <summary>
    /// Scene for the first level; its enabled and updateOrder members just mirror the local
    /// player's animated sprite, so they can only be read after initialize has created that sprite.
    /// </summary>
    public class Level1 : Scene, IUpdatable
    {
        public static bool listening = true;

        // Variables
        private int _fireTileNumber = 1;
        /// <summary>
        /// Counters that make entity names unique; a timer and its entity are given the same
        /// counter value, so each counter is used for one name and then incremented.
        /// </summary>
        private int _bombNumber     = 1;
        private int _brickNumber    = 1;
        private int _explodeNumber  = 1;
        private int _collectableNumber  = 1;

        // NetComms
        private DrawBricks _getBricks           = null;
        private NewBomb    _sendingBomb         = null;
        private StartLocations _startLocations  = null;

        // Player spawn
        private double _serverTick              = 2.5;
        private List<TiledObject> _challegersSpawn = new List<TiledObject>();

        // Audio
        private List<SoundEffect> _soundEffects = new List<SoundEffect>();

        // TiledMap
        private TiledMap _tileMap;
        private List<TiledObject> _spawnLocations;
        private TiledObject _spawn;
        private TiledTileLayer _tiledLayer;
        private TiledObjectGroup _objectLayer;
        private TiledObjectGroup _destructables;
        private TiledObject _spawnChallenger;

        // The number of players and your number
        private int _numberOfPlayers;
        private int _myNumber;

        // NetComms
        private Response response;
        private Thread rxThread;
        private object _rxLock = new object();   // Held by the receiving thread and by update, as both change the bombs, moves and entities

        // Declare Song.
        private Song _backgroundMusic;

        // Declare Textures
        private Texture2D _bomb_Texture;
        private Texture2D _localPlayer_Down_Texture;
        private Texture2D _localPlayer_Up_Texture;
        private Texture2D _localPlayer_Side_Texture;
        private Texture2D _connectedPlayer_Down_Texture;
        private Texture2D _connectedPlayer_Up_Texture;
        private Texture2D _connectedPlayer_Side_Texture;
        private Texture2D _destructableBrick;
        private Texture2D _tombstone_Texture;
        private Texture2D _bombExplodeCentre_Texture;
        private Texture2D _fire_Texture;
        private Texture2D _fire_TextureX;
        private Texture2D _fire_TextureY;
        private Texture2D _collectable_Texture;

        // Subtextures
        private List<Subtexture> _localPlayer_Down_Subtextures;
        private List<Subtexture> _localPlayer_Up_Subtextures;
        private List<Subtexture> _localPlayer_Side_Subtextures;
        private List<Subtexture> _bomb_SubTextures;
        private List<Subtexture> _connectedPlayer_Down_Subtextures;
        private List<Subtexture> _connectedPlayer_Up_Subtextures;
        private List<Subtexture> _connectedPlayer_Side_Subtextures;

        // Bomb animation
        private Sprite<Bomb> _bomb_Animation;

        /// <summary>
        /// Reads the local player's sprite, so it throws if read before initialize has set
        /// NezBomber.localPlayer_Animation.
        /// </summary>
        public bool enabled => NezBomber.localPlayer_Animation.enabled;

        public int updateOrder => NezBomber.localPlayer_Animation.updateOrder;

        public override void initialize()
        {
            addRenderer(new DefaultRenderer());

            // Load Textures
            _localPlayer_Down_Texture     = content.Load<Texture2D>("Graphics/Players/adventurerDown_m1");   // Player 1
            _localPlayer_Up_Texture       = content.Load<Texture2D>("Graphics/Players/adventurerUp_m1");
            _localPlayer_Side_Texture     = content.Load<Texture2D>("Graphics/Players/adventurerSide_m1");
            _connectedPlayer_Down_Texture = content.Load<Texture2D>("Graphics/Players/adventurerDown_m2");   // Player 2
            _connectedPlayer_Up_Texture   = content.Load<Texture2D>("Graphics/Players/adventurerUp_m2");
            _connectedPlayer_Side_Texture = content.Load<Texture2D>("Graphics/Players/adventurerSide_m2");
            _bomb_Texture                 = content.Load<Texture2D>("Graphics/Objects/bombSprite");
            _destructableBrick            = content.Load<Texture2D>("Graphics/Tiles/destructableBrick");
            _bombExplodeCentre_Texture    = content.Load<Texture2D>("Graphics/Objects/bombExplodeCentre");
            _tombstone_Texture            = content.Load<Texture2D>("Graphics/Objects/playerDead");
            _fire_TextureX                = content.Load<Texture2D>("Graphics/Objects/bombExplodeX");
            _fire_TextureY                = content.Load<Texture2D>("Graphics/Objects/bombExplodeY");
            _collectable_Texture          = content.Load<Texture2D>("Graphics/Objects/collectable");

            // Name Sprites -- Will allow us to access everything related with the sprite
            _bomb_SubTextures             = Subtexture.subtexturesFromAtlas(_bomb_Texture, 16, 16);

            // Each sheet is cut into 16x16 frames, and index 0 of each list is the idle frame the
            // sprites start with.
            _localPlayer_Down_Subtextures = Subtexture.subtexturesFromAtlas(_localPlayer_Down_Texture, 16, 16);
            _localPlayer_Up_Subtextures   = Subtexture.subtexturesFromAtlas(_localPlayer_Up_Texture, 16, 16);
            _localPlayer_Side_Subtextures = Subtexture.subtexturesFromAtlas(_localPlayer_Side_Texture, 16, 16);

            _connectedPlayer_Down_Subtextures = Subtexture.subtexturesFromAtlas(_connectedPlayer_Down_Texture, 16, 16);
            _connectedPlayer_Up_Subtextures   = Subtexture.subtexturesFromAtlas(_connectedPlayer_Up_Texture, 16, 16);
            _connectedPlayer_Side_Subtextures = Subtexture.subtexturesFromAtlas(_connectedPlayer_Side_Texture, 16, 16);

            // Load TiledMap
            _tileMap = Core.content.Load<TiledMap>("Maps/level1");

            // Get map layers -- Both the ObjectLayer and TileLayer which will be used
            _objectLayer   = _tileMap.getObjectGroup("Spawn");
            // Objects in this group are brick slots; their order must match the server's
            // bricksToDraw array, which is indexed alongside them below.
            _destructables = _tileMap.getObjectGroup("Destructables");

            // Entity: Level1-Map
            var level1Map = createEntity("Level1-Map");
            level1Map.addComponent(new TiledMapComponent(_tileMap, "Walls"));

            // Create spawn locations from ObjectLayer
            _spawnLocations = new List<TiledObject>();
            // The list index (0 to 3) is what the server's spawns array refers to, so the order of
            // these four names decides where each player starts.
            _spawnLocations.Add(_objectLayer.objectWithName("playerSpawn1"));
            _spawnLocations.Add(_objectLayer.objectWithName("playerSpawn2"));
            _spawnLocations.Add(_objectLayer.objectWithName("playerSpawn3"));
            _spawnLocations.Add(_objectLayer.objectWithName("playerSpawn4"));
            
            // Create tiledLayer from TileLayer
            _tiledLayer = _tileMap.getLayer<TiledTileLayer>("Walls");

            // Create list of wall tiles
            for (int y = 0; y < _tiledLayer.tiledMap.height; y++)
            {
                for (int x = 0; x < _tiledLayer.tiledMap.width; x++)
                {
                    // Any non-null tile in the "Walls" layer counts as a solid wall; its grid
                    // coordinates are what detect_Tile later compares fire positions against.
                    if (_tiledLayer.getTile(x, y) != null)
                        NezBomber.walls.Add(new Point(x, y));
                }
            }

            // Connect to Server
            NezBomber.tcpClient = new TcpClient();
            // Connect blocks, and an unreachable server throws here, so the scene never finishes
            // initializing.
            NezBomber.tcpClient.Connect(NezBomber.serverIP, NezBomber.port);
            NezBomber.stream    = NezBomber.tcpClient.GetStream();
            
            // Wait on StartGame command
            bool start = false;
            
            // Deserialize and receive info
            _startLocations      = NezBomber.bfmt.Deserialize(NezBomber.stream) as StartLocations;
            // The server must send StartLocations, DrawBricks and ClientSetup in exactly this
            // order; each Deserialize blocks until its object has arrived, and the as casts give
            // null if a different type comes in.
            _getBricks           = NezBomber.bfmt.Deserialize(NezBomber.stream) as DrawBricks;
            NezBomber.clientSetup = NezBomber.bfmt.Deserialize(NezBomber.stream) as ClientSetup;

            // Wait until all players have connected
            while (!start)
            {
                // Polls every 100 ms and throws away any message that is not StartGame, so
                // initialize does not return until every player has joined.
                if (NezBomber.stream.DataAvailable)
                {
                    object message = NezBomber.bfmt.Deserialize(NezBomber.stream);
                    if (message is StartGame)
                    {
                        start = true;
                    }
                }
                Thread.Sleep(100);
            }

            // Set number of players and your number
            _numberOfPlayers = NezBomber.clientSetup.maxClients;
            _myNumber        = NezBomber.clientSetup.clientNumber;

            // Load RandomBricks on Map
            for (int i = 0; i < _destructables.objects.Length; i++)
            {
                // A 1 at index i means the brick slot at destructables.objects[i] is filled in
                // this match; any other value leaves that slot empty.
                if (_getBricks.bricksToDraw[i] == 1)
                {
                    // The object position is its top-left corner, e.g. (32,48) with 16-pixel tiles
                    // gives tile (2,3), the form that detect_Tile checks.
                    Point brickTile = _tileMap.worldToTilePosition(_destructables.objects[i].position);
                    NezBomber.destructableBricks.Add(brickTile);  // Add destructable bricks to tile in tileMap list
                    
                    var destructibleBrick = createEntity("brick" + _brickNumber);
                    _brickNumber++;
                    destructibleBrick.tag = NezBomber.tagBrick;
                    destructibleBrick.addComponent(new Sprite(_destructableBrick));
                    // Sprites are centred on their entity, so half a tile is added to the corner;
                    // the example above gives (40,56), the same centre detect_Tile works out from
                    // tile (2,3).
                    destructibleBrick.transform.position = new Vector2(_destructables.objects[i].position.X + _tileMap.tileWidth / 2, _destructables.objects[i].position.Y + _tileMap.tileHeight / 2);
                }
            }

            // Load LocalPlayer
            _spawn = _spawnLocations[_startLocations.spawns[_myNumber]];
            // spawns[_myNumber] is an index into _spawnLocations; the half-tile offset again puts
            // the player on the tile centre.
            var player = createEntity("Player", new Vector2(_spawn.x + _tileMap.tileWidth / 2, _spawn.y + _tileMap.tileHeight / 2));
            player.addComponent(new Pathfinder(_tileMap, player));
            player.addComponent(new BoxCollider(_tileMap.tileWidth, _tileMap.tileHeight));

            // PlayerAnimation
            NezBomber.localPlayer_Animation = player.addComponent(new Sprite<Actor>(_localPlayer_Down_Subtextures[0]));
            // Players share render layer -1; bombs use 0, fire -2 and tombstones -3, and in Nez a
            // lower render layer is drawn in front.
            NezBomber.localPlayer_Animation.renderLayer = -1;

            new LoadActorAnimations(NezBomber.localPlayer_Animation, _localPlayer_Down_Subtextures, _localPlayer_Up_Subtextures, _localPlayer_Side_Subtextures);

            // Load ConnectedPlayers
            for (int i = 0; i < _numberOfPlayers; i++)
            {
                // Every other client number below maxClients gets a challenger entity named
                // "Challenger" plus its number, placed at its server-given spawn.
                if (i != _myNumber)
                {
                    _spawnChallenger = _spawnLocations[_startLocations.spawns[i]];
                    var challenger = createEntity("Challenger" + i, new Vector2(_spawnChallenger.x + _tileMap.tileWidth / 2, _spawnChallenger.y + _tileMap.tileHeight / 2));
                    challenger.addComponent(new Pathfinder(_tileMap, challenger));
                    challenger.addComponent(new BoxCollider(_tileMap.tileWidth, _tileMap.tileHeight));
                    
                    // chPlayer animation
                    NezBomber.connectedPlayer_Animation = challenger.addComponent(new Sprite<Actor>(_connectedPlayer_Down_Subtextures[0]));
                    // NezBomber.connectedPlayer_Animation is overwritten on each pass, so after
                    // the loop it refers to the last challenger created.
                    NezBomber.connectedPlayer_Animation.renderLayer = -1;

                    // chPlayer
                    new LoadActorAnimations(NezBomber.connectedPlayer_Animation, _connectedPlayer_Down_Subtextures, _connectedPlayer_Up_Subtextures, _connectedPlayer_Side_Subtextures);
                }
            }

            // Background Music
            _backgroundMusic = content.Load<Song>("Audio/music");
            // Subtracts from the current volume rather than setting it; from full volume 1.0 this
            // leaves 0.03.
            MediaPlayer.Volume -= (0.97f);
            MediaPlayer.IsRepeating = true;
            MediaPlayer.Play(_backgroundMusic);

            // Sound Effects
            _soundEffects.Add(content.Load<SoundEffect>("Audio/collected"));
            _soundEffects.Add(content.Load<SoundEffect>("Audio/explosion"));
            // Indices matter: 0 is the pickup sound, 1 the explosion and 2 the death sound, as
            // used by update and bombExploded.
            _soundEffects.Add(content.Load<SoundEffect>("Audio/playerDead"));

            // Start Recieving NetComms
            rxThread = new Thread(NetComms);
            // A background thread does not keep the process alive, so closing the game also ends
            // the receive loop.
            rxThread.IsBackground = true;
            rxThread.Start();
        }

        /// <summary>
        /// Receive loop for the rest of the game: exit is never set to true. Deserialization
        /// happens outside the lock and blocks until a whole message has arrived; only the changes
        /// to shared lists and entities are made while holding _rxLock. Message types other than
        /// NewBomb and PlayerPosition are read and ignored.
        /// </summary>
        private void NetComms()
        {
            bool exit = false;

            while(!exit)
            {
                if(NezBomber.stream.DataAvailable == true)
                {
                    object message = NezBomber.bfmt.Deserialize(NezBomber.stream);

                    lock (_rxLock)
                    {
                        if(message is NewBomb)
                        {
                            NewBomb newServerBomb = message as NewBomb;
                            // A server bomb is registered in the same lists as a local one, so
                            // explosions and detonation chains treat both alike.
                            NezBomber.bombPoints.Add(new Point(newServerBomb.x, newServerBomb.y));

                            // Adding ticking bomb from client who just placed bomb
                            float explosionPointX = newServerBomb.x * _tileMap.tileWidth + (_tileMap.tileWidth  * 0.5f);
                            // Tile coordinates to the pixel centre of the tile, e.g. tile (3,2)
                            // with 16-pixel tiles gives (56,40); detect_Tile and the placement
                            // check compare positions in this exact form.
                            float explosionPointY = newServerBomb.y * _tileMap.tileHeight + (_tileMap.tileHeight * 0.5f);
                            // The ticker and the entity below both take the name "bomb" plus
                            // _bombNumber; BasicBombTimer can only find the entity to explode
                            // through this shared name.
                            NezBomber.bombsTicking.Add(new BombTicker("bomb" + _bombNumber, NezBomber.bombTime, new Vector2(explosionPointX, explosionPointY)));

                            // Create Bomb Entity
                            var bomb = createEntity("bomb" + _bombNumber, new Vector2(explosionPointX, explosionPointY));
                            bomb.tag = NezBomber.tagBomb;
                        
                            // Create Bomb animation
                            _bomb_Animation = bomb.addComponent(new Sprite<Bomb>(_bomb_SubTextures[0]));
                            _bomb_Animation.renderLayer = 0;
                        
                            // Bomb
                            new LoadBombAnimations(_bomb_Animation, _bomb_SubTextures);
                            _bomb_Animation.play(Bomb.Ticking);

                            // The counter is shared with locally placed bombs, so names stay
                            // unique whichever side created the bomb.
                            _bombNumber++;
                        }

                        if(message is PlayerPosition)
                        {
                            PlayerPosition moveThis = message as PlayerPosition;
                            NezBomber.moves.Add(moveThis); 
                        }
                    }
                }
            }
        }

        // Bomb timer -- takes _deltaTime off every timer, then gives the entity of the first that ran out
        internal static Entity BasicBombTimer(List<Ticker> _timers, List<Entity> _entities, float _deltaTime = 0)
        {
            // Every timer is reduced first, so with _deltaTime 0 this is only a scan for ones that
            // have already run out.
            foreach (var ticker in _timers)
                ticker.timer -= _deltaTime;

            // Only one expired ticker is handled per call; callers loop until null to collect all
            // of them.
            for (int i = 0; i < _timers.Count; i++)
            {
                if (_timers[i].timer <= 0)
                {
                    foreach (var entity in _entities)
                    {
                        if (entity.name == _timers[i].name)
                        {
                            // The ticker is removed before returning so the next call does not
                            // return the same entity again; an expired ticker whose name matches
                            // no entity stays in the list.
                            _timers.Remove(_timers[i]);
                            return entity;
                        }
                    }
                }
            }
            // Null means no expired ticker with a matching entity, which ends the callers' while
            // loops.
            return null;
        }

        /// <summary>
        /// Called from update for each bomb whose timer ran out: plays the explosion, frees the
        /// bomb's tile and one bomb count, then spreads fire in four directions. Each fire entity
        /// gets a FireTicker so update removes it after burnTime.
        /// </summary>
        private void bombExploded(Entity _bomb)
        {
            SoundEffectInstance bombExplode = _soundEffects[1].CreateInstance();
            // The volume goes from 1.0 to 0.2.
            bombExplode.Volume -= 0.8f;
            bombExplode.Play();

            // The position is copied before destroy so the fire can still be centred where the
            // bomb was.
            Vector2 explosionVector = _bomb.position;   // Remember where bomb was
            _bomb.destroy(); // Remove bomb
            Point removeBomb = _tileMap.worldToTilePosition(explosionVector);
            NezBomber.bombPoints.Remove(removeBomb);
            // Every exploding bomb, including ones received from the server, gives back one bomb,
            // up to maxLocalPlayerBombs.
            if (NezBomber.localPlayerBombs < NezBomber.maxLocalPlayerBombs)
                NezBomber.localPlayerBombs++;

            // Create entity and add to fire list - "step" one tile into the direction of the bomb's position and continue for 1+ explosion radius
            // Create "Bomb" entity in center
            var bombExplodeCentre = createEntity("ExplodeCentre" + _explodeNumber, explosionVector);
            _explodeNumber++;
            bombExplodeCentre.tag = NezBomber.tagExplosion;
            bombExplodeCentre.addComponent(new Sprite(_bombExplodeCentre_Texture));
            // The centre sprite gets its own burn timer; the player-death check in update also
            // walks this list.
            NezBomber.burningTiles.Add(new FireTicker(bombExplodeCentre.name, NezBomber.burnTime, explosionVector));

            // Create "Bomb Tiles" which extend out on relevant axis, bound by NezBomber.firePower.
            for (int angle = 0; angle <= 270; angle += 90)
            {
                // tileNumber starts at 0, so each direction first checks the centre tile itself,
                // then goes out up to firePower tiles; with firePower 2 each arm covers offsets 0,
                // 1 and 2 tiles.
                for (int tileNumber = 0; tileNumber <= NezBomber.firePower; tileNumber++)
                {
                    // Angles 0, 90, 180 and 270 give direction (cos, -sin) = right, up, left,
                    // down, since screen Y grows downward; e.g. angle 90 with 16-pixel tiles gives
                    // Y offsets 0, -16 and -32.
                    float xPos = bombExplodeCentre.position.X + _tileMap.tileWidth * tileNumber * (float)Math.Cos(Math.PI * angle / 180);
                    float yPos = bombExplodeCentre.position.Y - _tileMap.tileHeight * tileNumber * (float)Math.Sin(Math.PI * angle / 180);
                    Vector2 firePosition = new Vector2(xPos, yPos);
                    // detect_Tile has side effects (it destroys bricks and sets bomb timers to 0),
                    // so it is called exactly once per position.
                    Tile whatTile = detect_Tile(firePosition);
                    // A bomb tile matches neither branch: no fire is drawn there but the loop goes
                    // on past it, and that bomb's timer was set to 0 so it explodes in the same
                    // frame.
                    if (whatTile == Tile.Empty || whatTile == Tile.Destructable)
                    {
                        var fireTile = createEntity("FireTile" + _fireTileNumber, firePosition);
                        _fireTileNumber++;
                        fireTile.tag = NezBomber.tagExplosion;
                        
                        _fire_Texture = _fire_TextureX;
                        // The vertical arms use the Y texture and the horizontal arms the X
                        // texture.
                        if (angle == 90 || angle == 270)
                            _fire_Texture = _fire_TextureY;

                        var fireSprite = new Sprite(_fire_Texture);
                        fireSprite.renderLayer = -2;

                        fireTile.addComponent(fireSprite);
                        NezBomber.burningTiles.Add(new FireTicker(fireTile.name, NezBomber.burnTime, firePosition));

                        if (whatTile == Tile.Destructable)
                        {
                            // Next(2) returns 0 or 1, so a burnt brick drops a collectable half of
                            // the time.
                            if (NezBomber.random.Next(2) == 0)
                                dropCollectable(firePosition);
                            // The brick tile itself burns, but fire stops there.
                            break;  // break out of for loop as fire can't go through destructibleBricks. 
                        }
                    }
                    else if (whatTile == Tile.Wall)
                    {
                        // A wall tile gets no fire and also ends this arm.
                        break; // break out of for loop as fire can't pass through wall tiles
                    }
                }
            }
        }

        // A collectable of a random kind on the tile of a burnt brick
        private void dropCollectable(Vector2 _position)
        {
            // All seven candidates share this one name, so whichever is picked matches the entity
            // created below.
            string name = "Collectable" + _collectableNumber;
            _collectableNumber++;

            Ticker[] kinds =
            {
                new CollectableMoreFire(name, NezBomber.collectableTime, _position),
                new CollectableLessFire(name, NezBomber.collectableTime, _position),
                new CollectableMoreBombs(name, NezBomber.collectableTime, _position),
                new CollectableLessBombs(name, NezBomber.collectableTime, _position),
                new CollectableMoreSpeed(name, NezBomber.collectableTime, _position),
                new CollectableLessSpeed(name, NezBomber.collectableTime, _position),
                new CollectableReset(name, NezBomber.collectableTime, _position),
            };
            // Next(7) picks one of the seven kinds with equal chance; the chosen ticker's timer
            // later removes the pickup if nobody takes it.
            NezBomber.collectables.Add(kinds[NezBomber.random.Next(kinds.Length)]);

            var collectable = createEntity(name, _position);
            collectable.tag = NezBomber.tagCollectable;
            collectable.addComponent(new Sprite(_collectable_Texture));
        }

        #region Tile Detectors
        /// <summary>
        /// Finds out what lies on the tile whose centre is _explosionVector, in order: destructable
        /// brick, wall, bomb, otherwise empty. The comparison is exact Vector2 equality, so the
        /// argument must be a tile centre computed the same way. Finding a brick also destroys it
        /// and removes it from NezBomber.destructableBricks; finding a bomb sets its timer to 0.
        /// </summary>
        private Tile detect_Tile(Vector2 _explosionVector)
        {
            // Check destructable bricks
            for (int i = 0; i < NezBomber.destructableBricks.Count; i++)
            {
                // Tile to centre pixel, e.g. brick tile (2,3) with 16-pixel tiles gives (40,56).
                float destructableBrickX = NezBomber.destructableBricks[i].X * _tileMap.tileWidth + (_tileMap.tileWidth * 0.5f);
                float destructableBrickY = NezBomber.destructableBricks[i].Y * _tileMap.tileHeight + (_tileMap.tileHeight * 0.5f);
                Vector2 destructableTile = new Vector2(destructableBrickX, destructableBrickY);

                if (_explosionVector == destructableTile)   // If true, fire is in same tile as a destructableTile, break out
                {
                    // Remove DestructableBrick
                    List<Entity> bricksNow = entities.entitiesWithTag(NezBomber.tagBrick);

                    foreach (var brick in bricksNow)
                        if (brick.position == destructableTile)
                            brick.destroy();

                    // Removing it here means a later explosion lets fire pass through this tile.
                    NezBomber.destructableBricks.Remove(NezBomber.destructableBricks[i]);
                    return Tile.Destructable;
                }
            }

            // Check wall tiles
            foreach (var wallPoint in NezBomber.walls)
            {
                float wallTileX = wallPoint.X * _tileMap.tileWidth + (_tileMap.tileWidth * 0.5f);
                float wallTileY = wallPoint.Y * _tileMap.tileHeight + (_tileMap.tileHeight * 0.5f);
                Vector2 wallTile = new Vector2(wallTileX, wallTileY);

                if (_explosionVector == wallTile)   // if true, fire is in same tile as a wallTile
                {
                    return Tile.Wall;
                }
            }

            // Check other bomb positions
            List<Entity> bombsNow = entities.entitiesWithTag(NezBomber.tagBomb);

            // Bomb entities are matched by position, and their tickers are found the same way,
            // since both sit on the same tile centre.
            for (int j = 0; j < bombsNow.Count; j++)
            {
                if (_explosionVector == bombsNow[j].position)
                {
                    // detonate other bomb(s)
                    foreach (var bombTicker in NezBomber.bombsTicking)
                        if (bombsNow[j].position == bombTicker.position)
                            bombTicker.timer = 0;

                    // The timer set to 0 is picked up by the next BasicBombTimer call in update's
                    // explosion loop, so chains go off in one frame.
                    return Tile.Bomb;
                }
            }

            // no other tiles at this corresponding position on map, therefore...
            return Tile.Empty;    // clear to create fire tile on this tileMap position
        }
        #endregion
        

        //
        // Update
        //
        public override void update()
        {
            // The lock keeps the receive thread from changing bombs, moves and entities while this
            // frame reads and changes them.
            lock (_rxLock)
            {
                // Local Player Death
                if (!NezBomber.isLocalPlayerDead)
                {
                    // Any burning tile on the player's tile kills them; the check runs only while
                    // the player is alive, so all of this block stops once they die.
                    foreach (FireTicker tile in NezBomber.burningTiles)
                    {
                        Point firingTile = _tileMap.worldToTilePosition(tile.position);
                        Point localPlayerTile = _tileMap.worldToTilePosition(NezBomber.localPlayer_Animation.transform.position);
                        if (firingTile == localPlayerTile)
                        {
                            SoundEffectInstance playerDead = _soundEffects[2].CreateInstance();
                            playerDead.Volume -= 0.9f;
                            playerDead.Play();

                            // The entity is not destroyed: it is moved to (0,0) and scaled to
                            // zero, which leaves the sprite in place for enabled and updateOrder
                            // to read.
                            NezBomber.localPlayer_Animation.transform.entity.setPosition(new Vector2(0, 0));
                            NezBomber.localPlayer_Animation.transform.entity.setScale(new Vector2(0, 0));
                            NezBomber.isLocalPlayerDead = true;
                        
                            // The tombstone goes at the fire tile's centre, which is the player's
                            // tile.
                            var deadZone = createEntity("Tombstone", tile.position);
                            var tomb = new Sprite(_tombstone_Texture);
                            tomb.renderLayer = -3;
                            deadZone.addComponent(tomb);
                        }
                    }

                    // Check collectables
                    for (int i = 0; i < NezBomber.collectables.Count; i++)
                    {
                        // Pickups are matched by tile, not by exact position, so touching any part
                        // of the tile counts.
                        Ticker collect = NezBomber.collectables[i];
                        Point collectTile = _tileMap.worldToTilePosition(collect.position);
                        Point localPlayerTile = _tileMap.worldToTilePosition(NezBomber.localPlayer_Animation.transform.position);

                        if (collectTile == localPlayerTile) // Player has walked over a collectable
                        {
                            // Exactly one branch can apply; if its limit is already reached (e.g.
                            // speed at max) no effect is applied, but the pickup is still removed
                            // and the sound plays.
                            if (collect is CollectableMoreSpeed && NezBomber.moveSpeed < NezBomber.maxMoveSpeed)
                            {
                                NezBomber.moveSpeed += 40;
                            }
                            else if (collect is CollectableLessSpeed && NezBomber.moveSpeed > 40)
                            {
                                // Speed only drops while above 40, so starting from 80 it goes 80,
                                // 40 and then stays at 40.
                                NezBomber.moveSpeed -= 40;
                            }
                            else if (collect is CollectableMoreBombs && NezBomber.localPlayerBombs < NezBomber.maxLocalPlayerBombs)
                            {
                                NezBomber.localPlayerBombs += 1;
                            }
                            else if (collect is CollectableLessBombs && NezBomber.maxLocalPlayerBombs > 1)
                            {
                                // This lowers the maximum, not the current count, and never below
                                // 1.
                                NezBomber.maxLocalPlayerBombs -= 1;
                            }
                            else if (collect is CollectableReset)
                            {
                                // Puts bombs, speed and fire power back to 1, 80 and 2.
                                NezBomber.localPlayerBombs = 1;
                                NezBomber.moveSpeed = 80;
                                NezBomber.firePower = 2;
                            }
                            else if (collect is CollectableMoreFire && NezBomber.firePower < NezBomber.maxFirePower)
                            {
                                NezBomber.firePower += 1;
                            }
                            else if (collect is CollectableLessFire && NezBomber.firePower > 1)
                            {
                                NezBomber.firePower -= 1;
                            }

                            // Remove Collectable from List -- Remove from map
                            List<Entity> collectables = entities.entitiesWithTag(NezBomber.tagCollectable);
                            // Removing from NezBomber.collectables here is safe because the outer
                            // loop breaks right after.
                            foreach (var collectible in collectables)
                            {
                                if (collectible.name == collect.name)
                                {
                                    collectible.destroy();
                                    NezBomber.collectables.Remove(collect);
                                }
                            }

                            // Play collectable sound effect
                            SoundEffectInstance award = _soundEffects[0].CreateInstance();
                            award.Volume -= 0.8f;
                            award.Play();
                            // At most one pickup per frame; the break is also needed because the
                            // list was just changed.
                            break;   // Make sure it stop looking at collectables once player walks into one
                        }
                    }

                    if (Input.rightMouseButtonPressed)
                    {
                        bool noBombs = true;
                        // The bomb is placed on the centre of the player's current tile, computed
                        // the same way as every other bomb position.
                        Point playerTile = _tileMap.worldToTilePosition(NezBomber.localPlayer_Animation.transform.position);
                        Console.WriteLine(playerTile);
                    
                        float xBomb = playerTile.X * _tileMap.tileWidth + (_tileMap.tileWidth * 0.5f);
                        float yBomb = playerTile.Y * _tileMap.tileHeight + (_tileMap.tileHeight * 0.5f);

                        Vector2 bombPosition = new Vector2(xBomb, yBomb);
                        foreach (var bomb in NezBomber.bombsTicking)
                            if (bomb.position == bombPosition)
                                noBombs = false;    // Tile already occupied by bomb, therefore no bomb will be placed.

                        // No bomb goes down if a ticking bomb is already on this tile or none are
                        // left; the count goes back up in bombExploded.
                        if(noBombs && NezBomber.localPlayerBombs != 0)
                        {
                            NezBomber.localPlayerBombs--;
                            var bomb = createEntity("bomb" + _bombNumber, bombPosition);

                            _sendingBomb = new NewBomb(playerTile, NezBomber.clientSetup.clientNumber);
                            // Serialize writes the NewBomb to the server on the game thread, and
                            // the tile stored next is read back from that message.
                            NezBomber.bfmt.Serialize(NezBomber.stream, _sendingBomb);  //Send packet to server

                            // Bomb packet sent to server
                            playerTile = new Point(_sendingBomb.x, _sendingBomb.y);
                            NezBomber.bombPoints.Add(playerTile);

                            bomb.tag = NezBomber.tagBomb;

                            // The ticker's name matches the entity created above, and the counter
                            // is incremented only after both have used it.
                            BombTicker bombTicker = new BombTicker("bomb" + _bombNumber, NezBomber.bombTime, bombPosition);
                            _bombNumber++;
                            NezBomber.bombsTicking.Add(bombTicker);
                            _bomb_Animation = bomb.addComponent(new Sprite<Bomb>(_bomb_SubTextures[0]));
                            _bomb_Animation.renderLayer = 0;
                            new LoadBombAnimations(_bomb_Animation, _bomb_SubTextures);

                            _bomb_Animation.play(Bomb.Ticking);
                        }
                    }
                }

                // Time.deltaTime is subtracted only on the first call; the loop's later calls pass
                // 0, so each frame reduces each timer once while still exploding every bomb that
                // is due, including ones bombExploded has just set to 0.
                var bombProgress = BasicBombTimer(NezBomber.bombsTicking, entities.entitiesWithTag(NezBomber.tagBomb), Time.deltaTime);

                while (bombProgress != null)
                {
                    bombExploded(bombProgress);
                    bombProgress = BasicBombTimer(NezBomber.bombsTicking, entities.entitiesWithTag(NezBomber.tagBomb));
                }

                // The same pattern removes every fire entity whose burnTime is up; its ticker was
                // already removed by BasicBombTimer.
                var explosionProgress = BasicBombTimer(NezBomber.burningTiles, entities.entitiesWithTag(NezBomber.tagExplosion), Time.deltaTime);

                while (explosionProgress != null)
                {
                    explosionProgress.destroy();
                    explosionProgress = BasicBombTimer(NezBomber.burningTiles, entities.entitiesWithTag(NezBomber.tagExplosion));
                }

                // Only one collectable can expire per frame because this is an if, not a loop; any
                // others that are due wait for later frames.
                var collectObject = BasicBombTimer(NezBomber.collectables, entities.entitiesWithTag(NezBomber.tagCollectable), Time.deltaTime);

                if (collectObject != null)
                {
                    collectObject.destroy();
                }

                // base.update runs the entities' components while the lock is still held, so the
                // receive thread cannot add entities during it.
                base.update();
            }
        }
    }
}
