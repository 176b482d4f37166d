// A stand-in for the Nez framework, written for this project from what it calls: MonoGame does the real work.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Nez.Tiled
{
    // A Tiled .tmx map: csv tile layers over one tileset image, and object groups
    public class TiledMap
    {
        public int width;
        public int height;
        public int tileWidth;
        public int tileHeight;
        public Texture2D tileset;
        public int firstGid;
        private List<TiledTileLayer> _layers = new List<TiledTileLayer>();
        private List<TiledObjectGroup> _objectGroups = new List<TiledObjectGroup>();

        /// <summary>
        /// Reads only the first tileset and csv layer data; Nez's loader handles several tilesets
        /// and other layer encodings.
        /// </summary>
        public TiledMap(string path, GraphicsDevice device)
        {
            XElement map = XDocument.Load(path).Root;
            width = (int)map.Attribute("width");
            height = (int)map.Attribute("height");
            tileWidth = (int)map.Attribute("tilewidth");
            tileHeight = (int)map.Attribute("tileheight");

            XElement tilesetElement = map.Element("tileset");
            firstGid = (int)tilesetElement.Attribute("firstgid");
            tileset = Texture2D.FromFile(device, Path.Combine(Path.GetDirectoryName(path), (string)tilesetElement.Element("image").Attribute("source")));

            foreach (var layer in map.Elements("layer"))
            {
                int[] gids = layer.Element("data").Value.Split(',').Select(gid => int.Parse(gid.Trim())).ToArray();
                _layers.Add(new TiledTileLayer(this, (string)layer.Attribute("name"), gids));
            }

            foreach (var group in map.Elements("objectgroup"))
                _objectGroups.Add(new TiledObjectGroup((string)group.Attribute("name"), group.Elements("object")
                    .Select(o => new TiledObject((string)o.Attribute("name"), (int)o.Attribute("x"), (int)o.Attribute("y"))).ToArray()));
        }

        public TiledObjectGroup getObjectGroup(string name)
        {
            return _objectGroups.Find(group => group.name == name);
        }

        public T getLayer<T>(string name) where T : TiledTileLayer
        {
            return (T)_layers.Find(layer => layer.name == name);
        }

        /// <summary>
        /// No clamping in this stub, so a position off the map gives a tile outside it, where Nez
        /// clamps to the map's bounds by default.
        /// </summary>
        public Point worldToTilePosition(Vector2 position)
        {
            return new Point((int)(position.X / tileWidth), (int)(position.Y / tileHeight));
        }
    }

    public class TiledTile
    {
        public int gid;

        public TiledTile(int gid)
        {
            this.gid = gid;
        }
    }

    public class TiledTileLayer
    {
        public TiledMap tiledMap;
        public string name;
        public TiledTile[] tiles;

        public TiledTileLayer(TiledMap map, string name, int[] gids)
        {
            tiledMap = map;
            this.name = name;
            tiles = gids.Select(gid => gid == 0 ? null : new TiledTile(gid)).ToArray();
        }

        // null where the layer has no tile
        public TiledTile getTile(int x, int y)
        {
            return tiles[x + y * tiledMap.width];
        }
    }

    public class TiledObjectGroup
    {
        public string name;
        public TiledObject[] objects;

        public TiledObjectGroup(string name, TiledObject[] objects)
        {
            this.name = name;
            this.objects = objects;
        }

        /// <summary>
        /// Throws when no object has the name, where Nez's version returns null.
        /// </summary>
        public TiledObject objectWithName(string name)
        {
            return objects.First(o => o.name == name);
        }
    }

    public class TiledObject
    {
        public string name;
        public int x;
        public int y;

        public TiledObject(string name, int x, int y)
        {
            this.name = name;
            this.x = x;
            this.y = y;
        }

        public Vector2 position => new Vector2(x, y);
    }

    // Draws one tile layer of a map from its entity's position
    public class TiledMapComponent : RenderableComponent
    {
        private TiledMap _map;
        private TiledTileLayer _layer;

        public TiledMapComponent(TiledMap map, string layerName)
        {
            _map = map;
            _layer = map.getLayer<TiledTileLayer>(layerName);
        }

        public override void render(SpriteBatch batch)
        {
            int columns = _map.tileset.Width / _map.tileWidth;
            for (int y = 0; y < _map.height; y++)
            {
                for (int x = 0; x < _map.width; x++)
                {
                    TiledTile tile = _layer.getTile(x, y);
                    if (tile == null)
                        continue;
                    int index = tile.gid - _map.firstGid;
                    var source = new Rectangle(index % columns * _map.tileWidth, index / columns * _map.tileHeight, _map.tileWidth, _map.tileHeight);
                    batch.Draw(_map.tileset, entity.position + new Vector2(x * _map.tileWidth, y * _map.tileHeight), source, Color.White);
                }
            }
        }
    }
}
