// A stand-in for the Nez framework, written for this project from what it calls: MonoGame does the real work.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Nez
{
    public interface IUpdatable
    {
        bool enabled { get; }
        int updateOrder { get; }
        void update();
    }

    public class Scene
    {
        public enum SceneResolutionPolicy
        {
            ShowAllPixelPerfect
        }

        internal static Point designResolution;

        /// <summary>
        /// Shared with Core here; in Nez each scene creates its own content manager.
        /// </summary>
        public NezContentManager content = Core.content;
        public EntityList entities = new EntityList();
        private List<DefaultRenderer> _renderers = new List<DefaultRenderer>();

        public Scene()
        {
            initialize();
        }

        public static void setDefaultDesignResolution(int width, int height, SceneResolutionPolicy policy)
        {
            designResolution = new Point(width, height);
        }

        public virtual void initialize()
        {
        }

        // Entities made or destroyed since the last update join or leave first, then every enabled IUpdatable component updates
        public virtual void update()
        {
            // updateOrder is never read here, so components update in entity order, then component
            // order; Nez sorts updatable components by it.
            entities.updateLists();
            foreach (var entity in entities)
                for (int i = 0; i < entity.components.Count; i++)
                    if (entity.components[i] is IUpdatable updatable && updatable.enabled)
                        updatable.update();
        }

        public void addRenderer(DefaultRenderer renderer)
        {
            _renderers.Add(renderer);
        }

        public Entity createEntity(string name)
        {
            return createEntity(name, Vector2.Zero);
        }

        public Entity createEntity(string name, Vector2 position)
        {
            var entity = new Entity(name);
            entity.scene = this;
            entity.position = position;
            entities.add(entity);
            return entity;
        }

        internal void render(SpriteBatch batch)
        {
            foreach (var renderer in _renderers)
                renderer.render(this, batch);
        }
    }

    // Guarded, as entities are also made by a scene's receiving thread
    public class EntityList : IEnumerable<Entity>
    {
        private List<Entity> _entities = new List<Entity>();
        private List<Entity> _added = new List<Entity>();
        private List<Entity> _removed = new List<Entity>();

        public void add(Entity entity)
        {
            lock (_added)
                _added.Add(entity);
        }

        public void remove(Entity entity)
        {
            lock (_added)
                _removed.Add(entity);
        }

        public void updateLists()
        {
            lock (_added)
            {
                _entities.AddRange(_added);
                _entities.RemoveAll(_removed.Contains);
                _added.Clear();
                _removed.Clear();
            }
        }

        public List<Entity> entitiesWithTag(int tag)
        {
            return _entities.FindAll(entity => entity.tag == tag);
        }

        public IEnumerator<Entity> GetEnumerator() => _entities.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    // Draws every renderable component, lower renderLayer in front
    public class DefaultRenderer
    {
        /// <summary>
        /// Draws with no camera, so only Core's screen matrix applies; Nez's renderer begins its
        /// batch with the scene camera's transform.
        /// </summary>
        public void render(Scene scene, SpriteBatch batch)
        {
            var renderables = scene.entities.SelectMany(entity => entity.components).OfType<RenderableComponent>();
            foreach (var renderable in renderables.OrderByDescending(renderable => renderable.renderLayer).ToList())
                renderable.render(batch);
        }
    }
}
