namespace NezBomber
{
    // Animations of a player
    public enum Actor
    {
        WalkDown,
        WalkUp,
        WalkLeft,
        WalkRight
    }

    // Animations of a bomb
    public enum Bomb
    {
        Ticking
    }

    // What fire finds on a tile
    public enum Tile
    {
        Empty,
        Destructable,
        Wall,
        Bomb
    }
}
