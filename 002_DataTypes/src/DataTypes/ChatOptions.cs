/*
 * An empty class marked Serializable that carries no data.
 */
using System;

namespace CYTEVIO.DataTypes
{
    [Serializable]
    public class ChatOptions
    {
    }
}
