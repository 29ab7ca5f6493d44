// Stand-in for DOTween (Demigiant), the tween engine: the game only calls DOTween.Init(), and no
// tween is ever created, so there is nothing to ready.
namespace DG.Tweening
{
    public static class DOTween
    {
        public static void Init()
        {
        }
    }
}
