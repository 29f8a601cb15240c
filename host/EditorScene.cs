// The host's scene table: the hero editor scene (newhero).
using UnityEngine;
using UnityEngine.UI;

public partial class Host
{
    void BuildNewHero(Transform canvas)
    {
        Scripts("Newhero", canvas, typeof(Newhero));
    }
}
