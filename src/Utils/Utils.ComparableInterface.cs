/*
 * Adds comparison and equality that stop at a given sub-level.
 */
using System;

namespace Telbetec.Utils {
  interface IVersionComparable<T> : IComparable<T> {
    int CompareTo(T other, int toSubLevel);

    bool Equals(T other, int toSubLevel);
  }
}
