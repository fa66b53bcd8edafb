/// <summary>
/// Picks an entry of an array at random (the pawns' sound sets).
/// </summary>
public static class ArrayExtensions
{
    public static T GetRandom<T>(this T[] array)
    {
        return array[UnityEngine.Random.Range(0, array.Length)];
    }
}
