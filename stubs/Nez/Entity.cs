// A stand-in for the Nez framework, written for this project from what it calls: MonoGame does the real work.
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Nez
{
    public class Entity
    {
        public string name;
        public int tag;
        public Scene scene;
        public Transform transform;
        public List<Component> components = new List<Component>();

        public Entity(string name)
        {
            this.name = name;
            transform = new Transform(this);
        }

        public Vector2 position
        {
            get { return transform.position; }
            set { transform.position = value; }
        }

        public T addComponent<T>(T component) where T : Component
        {
            component.entity = this;
            components.Add(component);
            return component;
        }

        public T getComponent<T>() where T : Component
        {
            return components.OfType<T>().FirstOrDefault();
        }

        public Entity setPosition(Vector2 position)
        {
            this.position = position;
            return this;
        }

        public Entity setScale(Vector2 scale)
        {
            transform.scale = scale;
            return this;
        }

        // Leaves the scene at its next update
        public void destroy()
        {
            scene.entities.remove(this);
        }
    }

    public class Transform
    {
        public Entity entity;
        public Vector2 position;
        public Vector2 scale = Vector2.One;

        public Transform(Entity entity)
        {
            this.entity = entity;
        }
    }

    public class Component
    {
        public Entity entity;

        public Transform transform => entity.transform;
    }

    public abstract class RenderableComponent : Component
    {
        public int renderLayer;

        public abstract void render(SpriteBatch batch);
    }

    // Nothing in the game asks a collider anything: it only stands on the entity
    public class BoxCollider : Component
    {
        /// <summary>
        /// Width and height are dropped in this stub; in Nez they size the collider's box, which
        /// registers with the physics system.
        /// </summary>
        public BoxCollider(float width, float height)
        {
        }
    }
}
