// Stand-in for DOTween (DG.Tweening): the callers only import the namespace; nothing of it is called.
namespace DG.Tweening
{
    public static class DOTween
    {
    }
}
