using GameTools;
using UnityEngine;
/*CatMull-Rom Spline that will take a list of points and interpolate between them if given
proper multidimensional points. Added centripetal, which uses a formula for basing the difference		
between points (dX,dY,dZ) as sqrt(sqrt((X1-X0)^2+(Y1-Y0)^2+(Z1-Z0)^2)), instead of the default of:		
(sqrt((X1-X0)^2+(Y1-Y0)^2+(Z1-Z0)^2))/ sqrt (left length of the interpolated segment + 1), which
is overshooting, whereas the former method does not.
*/
public class CatmullRomSpline {
        /* Calculating the interpolated points is done by calculating calculating a cubic polynomial that splines the points given. To get this polynomial,
        we use Hermite conditions for a point P0 -> P1 as P0(0) = P0,  P1 = P0(1), P0'(0) = Tangent[first point], and P1'(1) = Tangen[second point].
    These would create a polynomial that looks something like this:  

    P0(t) = a3*t^3 + a2*t^2 + a1*t + p0 = 0

We can now condense our polynomial into something with generalized coefficients using matrix transformations specific to Catmull-Rom's algorithm:

    _               _    _                  _     _      _
    |0.0, 1.0, 0.0, 0.0|    |-1/2, 3/2,-3/2, 1/2|     | p0 |
    |0.0, 0.0, 2.0, 0.0| -> | 1.0,-5/2, 2.0,-1/2| ->  | p0'|
    |-1/2, 0.0, 1/2, 0.0|    |-1/2, 0.0, 1/2, 0.0|     | p1 |
    |0.0, 0.0, 0.0, 1.0|    |0.0 , 1.0, 0.0, 0.0|     | p1'|
    -                -    -                  -     -    -

        The generalized polynomial is now ready, and (using the assumption that we are putting this in code), we will define this by creating a cubic poly, with points:
        c0, c1, c2, c3, which defines our polynomial above.
        */
    public class CubicPoly
    {
        public float c0, c1, c2, c3;

        /// <summary>
        /// Evaluates c0 + c1·t + c2·t² + c3·t³; t runs 0–1 across one segment.
        /// </summary>
        public float eval(float t)
        { // this is our interpolated point we're going to reference from
            float t2 = t * t;
            float t3 = t2 * t;
            return this.c0 + this.c1 * t + this.c2 * t2 + this.c3 * t3;
        }

    }
    /*
    As mentioned above, the basic Catmull-Rom specifies the tangents as tangent[1] = (p2-p0) / 2.0, tangent[2] = (p3-p1) / 2.0.
    We can use this to combine into our coefficients to calculate our polynomial. */

    public static void InitCubicPoly(float x0, float x1, float t0, float t1, CubicPoly p)
    {
        p.c0 = x0;
        p.c1 = t0;
        p.c2 = -3 * x0 + 3 * x1 - 2 * t0 - t1;
        p.c3 = 2 * x0 - 2 * x1 + t0 + t1;
    }


    /*
    Then, calculate the derivatives of tangents at each point, replacing tangents t1,t2 in our initCubicPoly, as seen here:
    t0 = 0.5f*(x2 - x0)
        t1 = 0.5f*(x3 - x1).
    */
    public static void InitCatmullRom(float x0, float x1, float x2, float x3, CubicPoly p)
    { // creating tangents at each cubic polynomial
        InitCubicPoly(x1, x2, 0.5f * (x2 - x0), 0.5f * (x3 - x1), p);
    }

    /* Using this polyonmial, we will interpolate along it's domain whenever called upon in
    our centripetalCR function.
    */
    public static void InitNonuniformCatmullRom(float x0, float x1, float x2, float x3, float dt0, float dt1, float dt2, CubicPoly p)
    {
        // compute tangents when parameterized in (t0,t1,t2,t3)
        float t1 = (x1 - x0) / dt0 - (x2 - x0) / (dt0 + dt1) + (x2 - x1) / dt1;
        float t2 = (x2 - x1) / dt1 - (x3 - x1) / (dt1 + dt2) + (x3 - x2) / dt2;

        // rescale tangents for parametrization in [0,1]
        t1 *= dt1;
        t2 *= dt1;

        InitCubicPoly(x1, x2, t1, t2, p);
    }

    /*
    Finally, using our centripetal formula with regards to the distances between each point: d(j-1)-j, we
    are able to interpolate from one point to the next using the Catmull-Rom algorithm.
    */
    public static void InitCentripetalCR(Vector2 p0, Vector2 p1, Vector2 p2, Vector2 p3, CubicPoly px, CubicPoly py)
    {
        // SqrMagnitude to the power 0.25 is the square root of the distance, which makes it
        // centripetal. A distance of 4 gives an interval of 2.
        float d1 = Mathf.Pow( (p0 - p1).SqrMagnitude(), 0.25f);
        float d2 = Mathf.Pow(( p1 - p2).SqrMagnitude(),0.25f);
        float d3 = Mathf.Pow((p2 - p3).SqrMagnitude(),0.25f);

        // Catmull-Rom gives Nan when two points are identical
        if (d2 < 0.0001f)
            d2 = 1f;

        if (d1 < 0.0001f)
            d1 = d2; // p0 and p1 are the same point. Make d1 = d2 so that control point becomes p1 (d1 / d2 => 1)

        if (d3 < 0.0001f)
            d3 = d2; // p2 and p3 are the same point. Make d3 = d2 so that control point becomes p1 (d2 / d3 => 1)

        InitNonuniformCatmullRom(p0.x, p1.x, p2.x, p3.x, d1, d2, d3, px);
        InitNonuniformCatmullRom(p0.y, p1.y, p2.y, p3.y, d1, d2, d3, py);
    }
}
