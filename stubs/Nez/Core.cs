// A stand-in for the Nez framework, written for this project from what it calls: MonoGame does the real work.
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Nez.Tiled;

namespace Nez
{
    public class Core : Game
    {
        public static NezContentManager content;
        public static Scene scene;

        private SpriteBatch _batch;

        /// <summary>
        /// enableEntitySystems is ignored in this stub; in Nez it turns on the scene's entity
        /// processor systems.
        /// </summary>
        public Core(int width, int height, bool isFullScreen, bool enableEntitySystems, string windowTitle, string contentDirectory)
        {
            var graphics = new GraphicsDeviceManager(this);
            graphics.PreferredBackBufferWidth = width;
            graphics.PreferredBackBufferHeight = height;
            graphics.IsFullScreen = isFullScreen;
            Window.Title = windowTitle;
            IsMouseVisible = true;
            content = new NezContentManager(Services, contentDirectory);
        }

        // The design resolution scaled by a whole number into the window, centred
        private Matrix screenMatrix()
        {
            Rectangle window = GraphicsDevice.PresentationParameters.Bounds;
            Point design = Scene.designResolution;
            int scale = Math.Max(1, Math.Min(window.Width / design.X, window.Height / design.Y));
            return Matrix.CreateScale(scale) * Matrix.CreateTranslation((window.Width - design.X * scale) / 2, (window.Height - design.Y * scale) / 2, 0);
        }

        protected override void Update(GameTime gameTime)
        {
            Time.deltaTime = (float)gameTime.ElapsedGameTime.TotalSeconds;
            Input.update(Matrix.Invert(screenMatrix()));
            scene?.update();
            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.Black);
            _batch ??= new SpriteBatch(GraphicsDevice);
            _batch.Begin(samplerState: SamplerState.PointClamp, transformMatrix: screenMatrix());
            scene?.render(_batch);
            _batch.End();
            base.Draw(gameTime);
        }
    }

    public static class Time
    {
        public static float deltaTime;
    }

    public static class Input
    {
        private static MouseState _previous;

        /// <summary>
        /// Plain settable fields here, which the tests write directly; in Nez these are read-only
        /// properties computed from the mouse state.
        /// </summary>
        public static bool leftMouseButtonPressed;
        public static bool rightMouseButtonPressed;
        // In design-resolution coordinates
        public static Vector2 mousePosition;

        internal static void update(Matrix windowToDesign)
        {
            MouseState mouse = Mouse.GetState();
            leftMouseButtonPressed = mouse.LeftButton == ButtonState.Pressed && _previous.LeftButton == ButtonState.Released;
            rightMouseButtonPressed = mouse.RightButton == ButtonState.Pressed && _previous.RightButton == ButtonState.Released;
            mousePosition = Vector2.Transform(mouse.Position.ToVector2(), windowToDesign);
            _previous = mouse;
        }
    }

    // Reads plain files under the content folder: .png textures, .tmx maps, .wav sound effects, .ogg songs
    public class NezContentManager : ContentManager
    {
        public NezContentManager(IServiceProvider serviceProvider, string rootDirectory) : base(serviceProvider, rootDirectory)
        {
        }

        /// <summary>
        /// Reads the raw file on every call and keeps nothing, unlike ContentManager.Load, which
        /// hands back its cached instance of an asset already loaded.
        /// </summary>
        public override T Load<T>(string assetName)
        {
            string path = Path.Combine(AppContext.BaseDirectory, RootDirectory, assetName);
            var device = ((IGraphicsDeviceService)ServiceProvider.GetService(typeof(IGraphicsDeviceService))).GraphicsDevice;
            if (typeof(T) == typeof(Texture2D))
                return (T)(object)Texture2D.FromFile(device, path + ".png");
            if (typeof(T) == typeof(TiledMap))
                return (T)(object)new TiledMap(path + ".tmx", device);
            if (typeof(T) == typeof(SoundEffect))
                return (T)(object)SoundEffect.FromFile(path + ".wav");
            return (T)(object)Song.FromUri(assetName, new Uri(path + ".ogg"));
        }
    }
}
