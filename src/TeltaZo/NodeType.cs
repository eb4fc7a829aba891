/*
 * Tells element nodes from attribute nodes, with fixed values 0 and 1.
 */
using System;

namespace TeltaZo
{
    public enum NodeType
    {
        Element = 0,
        Attribute = 1
    }
}
