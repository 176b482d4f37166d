/*
 * Defines Ticker, an abstract record of a name, a double timer and a Vector2 position, plus nine
 * subclasses that add no fields or behavior. Because every subclass stores the same three values,
 * only the runtime type tells them apart. NezBomber keeps such objects in static List<Ticker>
 * collections.
 */
using Microsoft.Xna.Framework;
using Nez;
using Nez.Sprites;

namespace NezBomber
{
    public abstract class Ticker 
    {
        private double _timer;
        private Vector2 _position;
        private string _name;

        /// <summary>
        /// These are plain accessors with no checks, so timer may go negative and name may be null.
        /// </summary>
        public double timer
        {
            get { return _timer; }
            set { _timer = value; }
        }

        public Vector2 position
        {
            get { return _position; }
            set { _position = value; }
        }

        public string name
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// Here the parameters _name, _timer and _position shadow the private fields of the same
        /// names, so each value is stored through its property. Writing _timer = _timer instead
        /// would only reassign the parameter.
        /// </summary>
        public Ticker(string _name, double _timer, Vector2 _position)
        {
            timer = _timer;
            position = _position;
            name = _name;
        }
    }

    internal class BombTicker : Ticker
    {
        /// <summary>
        /// Hands all three values to the base constructor, then sets them again through the
        /// properties, which leaves the same values. Every subclass below follows this pattern.
        /// </summary>
        public BombTicker(string _name, double _timer, Vector2 _position) : base(_name, _timer, _position)
        {
            timer = _timer;
            position = _position;
            name = _name;
        }
    }

    /// <summary>
    /// FireTicker is public, while the other subclasses are internal.
    /// </summary>
    public class FireTicker : Ticker
    {
        public FireTicker(string _name, double _timer, Vector2 _position) : base(_name, _timer, _position)
        {
            timer = _timer;
            position = _position;
            name = _name;
        }
    }

    /// <summary>
    /// The seven collectable subclasses below are alike apart from their type names.
    /// </summary>
    internal class CollectableMoreFire : Ticker
    {
        public CollectableMoreFire(string _name, double _timer, Vector2 _position) : base(_name, _timer, _position)
        {
            timer = _timer;
            position = _position;
            name = _name;
        }
    }

    internal class CollectableLessFire : Ticker
    {
        public CollectableLessFire(string _name, double _timer, Vector2 _position) : base(_name, _timer, _position)
        {
            timer = _timer;
            position = _position;
            name = _name;
        }
    }

    internal class CollectableMoreBombs : Ticker
    {
        public CollectableMoreBombs(string _name, double _timer, Vector2 _position) : base(_name, _timer, _position)
        {
            timer = _timer;
            position = _position;
            name = _name;
        }
    }

    internal class CollectableLessBombs : Ticker
    {
        public CollectableLessBombs(string _name, double _timer, Vector2 _position) : base(_name, _timer, _position)
        {
            timer = _timer;
            position = _position;
            name = _name;
        }
    }

    internal class CollectableMoreSpeed : Ticker
    {
        public CollectableMoreSpeed(string _name, double _timer, Vector2 _position) : base(_name, _timer, _position)
        {
            timer = _timer;
            position = _position;
            name = _name;
        }
    }

    internal class CollectableLessSpeed : Ticker
    {
        public CollectableLessSpeed(string _name, double _timer, Vector2 _position) : base(_name, _timer, _position)
        {
            timer = _timer;
            position = _position;
            name = _name;
        }
    }

    internal class CollectableReset : Ticker
    {
        public CollectableReset(string _name, double _timer, Vector2 _position) : base(_name, _timer, _position)
        {
            timer = _timer;
            position = _position;
            name = _name;
        }
    }
}
