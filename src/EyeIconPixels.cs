/*
 * Builds a 64×64 RGBA byte buffer for a round badge with an eye outline and pupil. The hidden
 * variant greys the eye and adds an orange diagonal slash. Pixels outside the disc stay all zero,
 * which is fully transparent.
 */
using System;

namespace SolreTec.WisplightControl;

public static class EyeIconPixels
{
  public const int Size = 64;

  public static byte[] Render(bool hidden)
  {
    var p = new byte[Size*Size*4];

    for(int y = 0; y < Size; y++)
        for(int x = 0; x < Size; x++)
        {
            // Maps each pixel centre to the range -1..1; for example, x=0 gives (0.5-32)/32 ≈
            // -0.98.
            double u = (x + .5 - Size/2.0) / (Size/2.0);
            double v = (y + .5 - Size/2.0) / (Size/2.0);
            int at = (y * Size + x) * 4;

            // Skips pixels beyond radius 0.94 (0.94² = .8836). A ring between radius 0.87 and 0.94
            // is recoloured below.
            if(u * u + v * v > .8836) continue;

            p[at]=18; p[at+1]=20; p[at+2]=23; p[at+3]=235;
            if(u * u + v * v > .7569) { p[at]=82; p[at+1]=74; p[at+2]=53; }

            bool stroke = Math.Abs(Math.Abs(v) - .38 * Math.Sin(Math.PI * (u + .72) / 1.44)) < .055 && Math.Abs(u) < .72;
            bool pupil = u * u + v * v < .0256;
            if(stroke || pupil) { p[at]=hidden?(byte)166:(byte)255; p[at+1]=hidden?(byte)170:(byte)222; p[at+2]=hidden?(byte)177:(byte)138; }

            if(hidden && Math.Abs(u) < .67 && Math.Abs(v + u * .85) < .085)
            {
                p[at]=255; p[at+1]=179; p[at+2]=68;
            }
        }
    return p;
  }
}
