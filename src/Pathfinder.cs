/*
 * Moves a player entity across the tile map once per scene update, in one of two ways chosen by
 * the entity's name. For "Player", a left click runs a breadth-first search from the player's tile
 * to the clicked tile, avoiding NezBomber.walls, destructableBricks and bombPoints. The resulting
 * tile list is then walked at NezBomber.moveSpeed, and on every frame the player moves,
 * walkDirection is published and a PlayerPosition is written to NezBomber.stream. Any other entity
 * copies the positions for its client number out of NezBomber.moves, removing each one it applies.
 * Both paths end by playing or stopping the entity's Sprite<Actor>, so that component must be on
 * the entity.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Nez;
using Nez.Sprites;
using Nez.Tiled;
using NezBomber.Library;

namespace NezBomber
{
    // Walks a player over the map's tiles: the local player to the tile clicked, sending where it is,
    // a challenger to the positions its client sent
    public class Pathfinder : Component, IUpdatable
    {
        private TiledMap _tileMap;
        private Entity _entity;
        private int _clientNumber;
        /// <summary>
        /// Tile coordinates still to reach, next one first; walk consumes it from the front and
        /// findPath replaces it whole.
        /// </summary>
        private List<Point> _path = new List<Point>();
        private Actor _walkDirection = Actor.WalkDown;
        /// <summary>
        /// Seconds spent without moving, reset by any movement; it only delays stopping the
        /// animation.
        /// </summary>
        private double _idleTime;

        public bool enabled => true;

        public int updateOrder => 0;

        public Pathfinder(TiledMap _map, Entity _player)
        {
            _tileMap = _map;
            _entity = _player;
            // A name such as "Challenger2" yields client 2 from its suffix, and a suffix that is
            // not a number makes int.Parse throw. "Player" reads NezBomber.clientSetup, so that
            // must already be set when the component is built.
            if (_entity.name == "Player")
                _clientNumber = NezBomber.clientSetup.clientNumber;
            else
                _clientNumber = int.Parse(_entity.name.Substring("Challenger".Length));
        }

        public void update()
        {
            bool moved;
            if (_entity.name == "Player")
            {
                // Returns before the animation step as well, so a dead player's sprite keeps
                // whatever state it was left in.
                if (NezBomber.isLocalPlayerDead)
                    return;

                // A click on a tile that can't be reached leaves the current path running, as
                // findPath returns before clearing it.
                if (Input.leftMouseButtonPressed)
                    findPath(_tileMap.worldToTilePosition(Input.mousePosition));

                moved = walk();
                if (moved)
                {
                    NezBomber.walkDirection = _walkDirection;
                    // One message per frame that moved, written on the update thread straight to
                    // the shared stream, with the entity's pixel position rather than its tile.
                    NezBomber.bfmt.Serialize(NezBomber.stream, new PlayerPosition(_clientNumber, _entity.position.X, _entity.position.Y));
                }
            }
            else
                moved = follow();

            // Walk animation while moving, stopped once it has stood still a moment
            Sprite<Actor> animation = _entity.getComponent<Sprite<Actor>>();
            // Stopping waits until idle time passes 0.1 s, so a single still frame doesn't reset
            // the walk cycle; at 0.016 s a frame it stops on the seventh still frame (0.112).
            // Frames with deltaTime 0 never add to it.
            if (moved)
            {
                _idleTime = 0;
                animation.play(_walkDirection);
            }
            else if ((_idleTime += Time.deltaTime) > 0.1)
                animation.stop();
        }

        // Breadth-first over free tiles in four directions; a target it can't reach leaves the path as it is
        private void findPath(Point _target)
        {
            Point start = _tileMap.worldToTilePosition(_entity.position);
            // Each reached tile maps to the tile it was reached from. The start maps to itself,
            // which also marks it as visited.
            var cameFrom = new Dictionary<Point, Point> { [start] = start };
            var frontier = new Queue<Point>();
            frontier.Enqueue(start);

            // Stops as soon as the target is reached, so the path has the fewest four-way steps.
            while (frontier.Count > 0 && !cameFrom.ContainsKey(_target))
            {
                Point tile = frontier.Dequeue();
                foreach (var next in new[] { new Point(tile.X + 1, tile.Y), new Point(tile.X - 1, tile.Y), new Point(tile.X, tile.Y + 1), new Point(tile.X, tile.Y - 1) })
                {
                    // A blocked target never enters cameFrom, so clicking a wall, brick or bomb
                    // ends at the check below without touching the path.
                    if (!cameFrom.ContainsKey(next) && !NezBomber.walls.Contains(next) && !NezBomber.destructableBricks.Contains(next) && !NezBomber.bombPoints.Contains(next))
                    {
                        cameFrom[next] = tile;
                        frontier.Enqueue(next);
                    }
                }
            }

            if (!cameFrom.ContainsKey(_target))
                return;

            _path.Clear();
            // Follows cameFrom back from the target, inserting at the front so the list runs start
            // to target; when target equals start the loop doesn't run and the path is only the
            // start tile.
            for (Point tile = _target; tile != start; tile = cameFrom[tile])
                _path.Insert(0, tile);
            _path.Insert(0, start);    // back to the centre of its own tile first
        }

        // Tile centre to tile centre at NezBomber.moveSpeed pixels a second
        private bool walk()
        {
            // Pixel budget for this frame, e.g. a speed of 80 with deltaTime 0.1 gives 8.
            float distance = NezBomber.moveSpeed * Time.deltaTime;
            bool moved = false;
            // The budget may span several tile centres in one frame: with 8 px left and a centre 5
            // px away, it snaps there and spends the remaining 3 px toward the next.
            while (distance > 0 && _path.Count > 0)
            {
                Vector2 centre = new Vector2(_path[0].X * _tileMap.tileWidth + (_tileMap.tileWidth * 0.5f), _path[0].Y * _tileMap.tileHeight + (_tileMap.tileHeight * 0.5f));
                Vector2 step = centre - _entity.position;
                if (step.Length() <= distance)
                {
                    _entity.position = centre;
                    _path.RemoveAt(0);
                }
                else
                    _entity.position += Vector2.Normalize(step) * distance;
                // Subtracting the full step length drives the budget to zero or below after a
                // partial move, which ends the loop.
                distance -= step.Length();
                face(step);
                // A zero step, such as a path of just the start tile while already centred, pops
                // the tile but doesn't count as moving or change facing.
                moved = moved || step != Vector2.Zero;
            }
            return moved;
        }

        private bool follow()
        {
            bool moved = false;
            // Applies every queued move for this client in arrival order, so several received in
            // one frame end at the last. Moves for other clients stay queued, and i-- keeps the
            // index on the item shifted into the removed slot.
            for (int i = 0; i < NezBomber.moves.Count; i++)
            {
                PlayerPosition move = NezBomber.moves[i];
                if (move.clientNumber != _clientNumber)
                    continue;

                Vector2 next = new Vector2(move.x, move.y);
                face(next - _entity.position);
                _entity.position = next;
                NezBomber.moves.RemoveAt(i--);
                moved = true;
            }
            return moved;
        }

        /// <summary>
        /// The larger axis wins, and a tie such as (3, -3) counts as vertical (WalkUp). A zero step
        /// keeps the previous facing.
        /// </summary>
        private void face(Vector2 _step)
        {
            if (_step == Vector2.Zero)
                return;
            if (System.Math.Abs(_step.X) > System.Math.Abs(_step.Y))
                _walkDirection = _step.X > 0 ? Actor.WalkRight : Actor.WalkLeft;
            else
                _walkDirection = _step.Y > 0 ? Actor.WalkDown : Actor.WalkUp;
        }
    }
}
