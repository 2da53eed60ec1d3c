using System.Collections.Generic;
using System.Drawing;

namespace TaldaTor.Shared.Data
{
    /// <summary>The four colours of a four-colour group, in FF, FM, MF, MM order.</summary>
    public class QuadColor
    {
        public QuadColor(Color ff, Color fm, Color mf, Color mm)
        {
            FF = ff;
            FM = fm;
            MF = mf;
            MM = mm;
        }

        public Color FF { get; }

        public Color FM { get; }

        public Color MF { get; }

        public Color MM { get; }

        public IEnumerable<Color> ToEnumerable()
        {
            yield return FF;
            yield return FM;
            yield return MF;
            yield return MM;
        }
    }
}
