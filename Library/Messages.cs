using System;
using Microsoft.Xna.Framework;

// The messages that the clients and the server send each other with BinaryFormatter
namespace NezBomber.Library
{
    public enum RequestType
    {
        Greeting
    }

    [Serializable]
    public class Request
    {
        public RequestType type;

        public Request(RequestType _type)
        {
            type = _type;
        }
    }

    [Serializable]
    public class Response
    {
    }

    // The spawn (0 to 3) of each client number
    [Serializable]
    public class StartLocations
    {
        public int[] spawns;

        public StartLocations(int[] _spawns)
        {
            spawns = _spawns;
        }
    }

    // 1 where a Destructables object of the map gets a brick, else 0
    [Serializable]
    public class DrawBricks
    {
        public int[] bricksToDraw;

        public DrawBricks(int[] _bricksToDraw)
        {
            bricksToDraw = _bricksToDraw;
        }
    }

    [Serializable]
    public class ClientSetup
    {
        public int maxClients;
        public int clientNumber;

        public ClientSetup(int _maxClients, int _clientNumber)
        {
            maxClients = _maxClients;
            clientNumber = _clientNumber;
        }
    }

    [Serializable]
    public class StartGame
    {
    }

    // A bomb laid on tile (x, y)
    [Serializable]
    public class NewBomb
    {
        public int x;
        public int y;
        public int clientNumber;

        public NewBomb(Point _tile, int _clientNumber)
        {
            x = _tile.X;
            y = _tile.Y;
            clientNumber = _clientNumber;
        }
    }

    // Where a walking player is, in world pixels
    [Serializable]
    public class PlayerPosition
    {
        public int clientNumber;
        public float x;
        public float y;

        public PlayerPosition(int _clientNumber, float _x, float _y)
        {
            clientNumber = _clientNumber;
            x = _x;
            y = _y;
        }
    }
}
