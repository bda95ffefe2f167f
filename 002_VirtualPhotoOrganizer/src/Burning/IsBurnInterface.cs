/*
 * Empty marker attribute that can be placed only on classes.
 */
using System;

namespace VirtualPhotoOrganizer.Burning
{
    [AttributeUsage(AttributeTargets.Class)]
    class IsBurnInterface : Attribute
    {
        public IsBurnInterface()
        {
        }
    }
}
