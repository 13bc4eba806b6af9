/*
 * Applies a transform to a value unless skip is set, and rejects a null transform even when
 * skipping.
 */
using System;
using Resources;

namespace App.Segments
{
    public static class ConditionalApplier
    {
        public static T ApplyUnless<T>(T value, bool skip, Func<T, T> transform)
        {
            if (transform == null)
            {
                throw new ArgumentNullException(StringTable.TransformArgumentName());
            }

            return skip ? value : transform(value);
        }
    }
}
