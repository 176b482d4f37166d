/*
 * Registers the four walking animations of a Sprite<Actor> in one constructor call. Each direction
 * gets the first four frames of its list, played at 15 frames per second. The object keeps no
 * state afterwards.
 */
using System.Collections.Generic;
using Nez.Sprites;
using Nez.Textures;

namespace NezBomber
{
    public class LoadActorAnimations
    {
        /// <summary>
        /// Each list must hold at least four subtextures, or the indexing throws
        /// ArgumentOutOfRangeException. Entries past index 3 are ignored.
        /// </summary>
        public LoadActorAnimations(
            Sprite<Actor> _actor, 
            List<Subtexture> _down_Subtextures, 
            List<Subtexture> _up_Subtextures,
            List<Subtexture> _side_Subtextures)
        {
            // At 15 fps, a four-frame loop lasts about 4 / 15 ≈ 0.27 seconds.
            _actor.addAnimation(Actor.WalkDown, new SpriteAnimation(
              new List<Subtexture>()
              {
                    _down_Subtextures[0],
                    _down_Subtextures[1],
                    _down_Subtextures[2],
                    _down_Subtextures[3],
              }).setFps(15));

            _actor.addAnimation(Actor.WalkUp, new SpriteAnimation(
               new List<Subtexture>()
               {
                        _up_Subtextures[0],
                        _up_Subtextures[1],
                        _up_Subtextures[2],
                        _up_Subtextures[3],
               }).setFps(15));

            _actor.addAnimation(Actor.WalkLeft, new SpriteAnimation(
                new List<Subtexture>()
                {
                        _side_Subtextures[0],
                        _side_Subtextures[1],
                        _side_Subtextures[2],
                        _side_Subtextures[3],
                }).setFps(15));

            // WalkRight takes the same four side frames as WalkLeft, so both animations play
            // identical images.
            _actor.addAnimation(Actor.WalkRight, new SpriteAnimation(
                 new List<Subtexture>()
                 {
                        _side_Subtextures[0],
                        _side_Subtextures[1],
                        _side_Subtextures[2],
                        _side_Subtextures[3],
                 }).setFps(15));
        }
    }
}
