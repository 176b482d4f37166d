/*
 * Registers the bomb's ticking animation on a sprite the caller passes in, building it from the
 * first six subtextures; the constructor does all the work and keeps no state.
 */
using System.Collections.Generic;
using Nez.Sprites;
using Nez.Textures;

namespace NezBomber
{
    public class LoadBombAnimations
    {
        public LoadBombAnimations(
            Sprite<Bomb> _bomb_Animation,
            List<Subtexture> _bomb_SubTextures)
        {
            // Needs at least six subtextures, or the indexing throws ArgumentOutOfRangeException;
            // at one frame per second, the six frames take six seconds per pass.
            _bomb_Animation.addAnimation(Bomb.Ticking, new SpriteAnimation(
                                new List<Subtexture>()
                                {
                                        _bomb_SubTextures[0],
                                        _bomb_SubTextures[1],
                                        _bomb_SubTextures[2],
                                        _bomb_SubTextures[3],
                                        _bomb_SubTextures[4],
                                        _bomb_SubTextures[5],
                                }).setFps(1));
        }
    }
}
