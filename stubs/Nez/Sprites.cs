// A stand-in for the Nez framework, written for this project from what it calls: MonoGame does the real work.
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Nez.Textures;

namespace Nez.Textures
{
    public class Subtexture
    {
        public Texture2D texture2D;
        public Rectangle sourceRect;

        public Subtexture(Texture2D texture, Rectangle sourceRect)
        {
            texture2D = texture;
            this.sourceRect = sourceRect;
        }

        // The cells of a texture, row by row
        public static List<Subtexture> subtexturesFromAtlas(Texture2D texture, int cellWidth, int cellHeight)
        {
            var subtextures = new List<Subtexture>();
            for (int y = 0; y + cellHeight <= texture.Height; y += cellHeight)
                for (int x = 0; x + cellWidth <= texture.Width; x += cellWidth)
                    subtextures.Add(new Subtexture(texture, new Rectangle(x, y, cellWidth, cellHeight)));
            return subtextures;
        }
    }
}

namespace Nez.Sprites
{
    // Drawn centred on its entity, with the entity's scale
    public class Sprite : RenderableComponent
    {
        public Subtexture subtexture;

        public Sprite(Subtexture subtexture)
        {
            this.subtexture = subtexture;
        }

        public Sprite(Texture2D texture) : this(new Subtexture(texture, texture.Bounds))
        {
        }

        /// <summary>
        /// Always white, unflipped and at layer depth 0 in this stub, where Nez's Sprite draws with
        /// its color, flip and layerDepth settings.
        /// </summary>
        public override void render(SpriteBatch batch)
        {
            batch.Draw(subtexture.texture2D, entity.position, subtexture.sourceRect, Color.White, 0,
                subtexture.sourceRect.Size.ToVector2() / 2, transform.scale, SpriteEffects.None, 0);
        }
    }

    public class Sprite<TEnum> : Sprite, IUpdatable where TEnum : struct
    {
        private Dictionary<TEnum, SpriteAnimation> _animations = new Dictionary<TEnum, SpriteAnimation>();
        private float _elapsed;

        public TEnum currentAnimation;
        public bool isPlaying;

        public bool enabled => true;
        public int updateOrder => 0;

        public Sprite(Subtexture subtexture) : base(subtexture)
        {
        }

        public Sprite<TEnum> addAnimation(TEnum key, SpriteAnimation animation)
        {
            _animations[key] = animation;
            return this;
        }

        // Goes on where the same animation already plays
        public void play(TEnum key)
        {
            if (isPlaying && currentAnimation.Equals(key))
                return;
            currentAnimation = key;
            isPlaying = true;
            _elapsed = 0;
        }

        public void stop()
        {
            isPlaying = false;
        }

        public void update()
        {
            if (!isPlaying)
                return;
            SpriteAnimation animation = _animations[currentAnimation];
            _elapsed += Time.deltaTime;
            subtexture = animation.frames[(int)(_elapsed * animation.fps) % animation.frames.Count];
        }
    }

    public class SpriteAnimation
    {
        public List<Subtexture> frames;
        public float fps;

        public SpriteAnimation(List<Subtexture> frames)
        {
            this.frames = frames;
        }

        public SpriteAnimation setFps(float fps)
        {
            this.fps = fps;
            return this;
        }
    }
}
