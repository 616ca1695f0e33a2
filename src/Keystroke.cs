/// <summary>
/// The letter keys that KeystrokeManager reports (debug keys); A to Z in alphabet order.
/// </summary>
public enum Keystroke
{
    A, B, C, D, E, F, G, H, I, J, K, L, M,
    N, O, P, Q, R, S, T, U, V, W, X, Y, Z
}
