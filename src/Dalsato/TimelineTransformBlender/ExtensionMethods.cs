/*
 * Array helpers for editing blender lists. RemoveAt builds a new array one element shorter.
 * SwapElement exchanges two slots in place and returns that same array.
 */
using System;

namespace Dalsato.TimelineTransformBlender
{
  public static class ExtensionMethods
  {
    // -------------------------------------------------------------------------
    public static T[] RemoveAt<T>(this T[] source, int index)
    {
      var result = new T[source.Length - 1];
      if (index > 0)
      {
        Array.Copy(source, 0, result, 0, index);
      }
      if (index < source.Length - 1)
      {
        // Shifts the tail after index down one slot. For example, with length 4 and index 1, it
        // copies 2 elements from position 2 into position 1.
        Array.Copy(source, index + 1, result, index, source.Length - index - 1);
      }
      return result;
    }

    // -------------------------------------------------------------------------
    public static T[] SwapElement<T>(this T[] array, int oldIndex, int newIndex)
    {
      var temp = array[newIndex];
      array[newIndex] = array[oldIndex];
      array[oldIndex] = temp;
      return array;
    }
  }
}
