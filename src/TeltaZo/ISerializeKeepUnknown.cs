/*
 * Gives implementers one read-write property, unknowns, typed as Object so any value fits.
 */
using System;

namespace TeltaZo
{
    public interface ISerializeKeepUnknown
    {
        Object unknowns
        {
            get;set; 
        }
    }
}
