using System;

/// <summary>
/// Samples a 2D Bezier curve of any degree. The control points come as x, y pairs; the curve is
/// evaluated with Bernstein polynomials at evenly spaced parameters from 0 to 1.
/// </summary>
public class BezierCurve
{
	/// <summary>
	/// Fills p with outputPoints samples of the curve through the control points b (x0, y0, x1, y1 ...),
	/// as x, y pairs; p must hold 2 * outputPoints values. The first sample is the first control point
	/// and the last sample is the last control point.
	/// </summary>
	public void Bezier2D(double[] b, int outputPoints, ref double[] p)
	{
		int controlPoints = b.Length / 2;
		if (controlPoints == 0 || outputPoints <= 0)
		{
			return;
		}

		int degree = controlPoints - 1;
		double step = outputPoints > 1 ? 1.0 / (outputPoints - 1) : 0.0;

		for (int k = 0; k < outputPoints; k++)
		{
			// The last parameter is set to 1 exactly, so rounding never leaves the end short.
			double t = (k == outputPoints - 1) ? 1.0 : k * step;
			double x = 0.0;
			double y = 0.0;

			for (int i = 0; i <= degree; i++)
			{
				double basis = Binomial(degree, i) * Math.Pow(t, i) * Math.Pow(1.0 - t, degree - i);
				x += basis * b[2 * i];
				y += basis * b[2 * i + 1];
			}

			p[2 * k] = x;
			p[2 * k + 1] = y;
		}
	}

	private static double Binomial(int n, int k)
	{
		double result = 1.0;
		for (int i = 1; i <= k; i++)
		{
			result = result * (n - k + i) / i;
		}
		return result;
	}
}
