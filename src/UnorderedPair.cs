/*
 * Builds an UnorderedPair<T> from two items, letting the compiler infer T.
 */
using UnityEngine;
using UnityEngine.UI;

public static class UnorderedPair
{
    public static UnorderedPair<T> Create<T>(T item1, T item2)
    {
        return new UnorderedPair<T>(item1, item2);
    }
}
