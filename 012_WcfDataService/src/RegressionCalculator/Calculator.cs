/*
 * Calculator fits an ordinary least squares regression with an intercept and reports fit
 * statistics. The constructor adds a leading column of ones to the regressors and solves the
 * normal equations, coefficients = (XᵀX)⁻¹Xᵀy. When that inverse comes back with NaN, columns are
 * dropped until it does not, and zeros are put back in their places. GetParameters then uses the
 * stored inverse, coefficients and data to compute the residual error, R², the F test and
 * per-coefficient p-values from Math.NET distributions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common.DataService;
using MathNet.Numerics;
using MathNet.Numerics.Distributions;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Single;

namespace RegressionCalculator
{
    public class Calculator
    {
        /* Public */

        public Calculator (float[,] incomings, float[] outgoings)
        {
            _incomings = incomings;
            _outgoings = outgoings;
            var extendedMtx = DenseMatrix.OfArray (CreateExtendedMatrix (_incomings));
            var matrixB = new DenseVector (_outgoings);
            var transposed = extendedMtx.Transpose ();

            _inversedMatrix = transposed.Multiply (extendedMtx).Inverse ();
            _cutIndexes = null;

            // A NaN in the first cell of the inverse is taken as the sign of a singular XᵀX.
            if (float.IsNaN (_inversedMatrix [0, 0]))
            {
                extendedMtx = CutIncoming (extendedMtx, out _cutIndexes);
                transposed = extendedMtx.Transpose ();
                _inversedMatrix = transposed.Multiply (extendedMtx).Inverse ();
            }

            _coefficients = _inversedMatrix.Multiply (transposed).Multiply (matrixB).ToArray ();

            if (_cutIndexes != null)
            {
                List<float> coefficients = new List<float> (_coefficients);

                // Cut indexes are ascending, so inserting zeros in order puts each back at its
                // original column; e.g. cuts {2,4} turn [a,b,c] into [a,b,0,c,0].
                for (var i = 0; i < _cutIndexes.Count; i++)
                {
                    coefficients.Insert (_cutIndexes [i], 0f);
                }

                _coefficients = coefficients.ToArray ();
            }
        }

        public float[] Coefficients
        {
            get
            {
                return _coefficients;
            }
        }

        private static DenseMatrix CutIncoming (DenseMatrix incoming, out List<int> cutIndexes)
        {
            cutIndexes = new List<int> ();

            // The first cut is the column where removing it and all columns to its right first
            // gives an invertible matrix. Each later column is then added to the cuts while the
            // matrix without the current cuts is still singular.
            var leftIndex = GetRightLimitIndex (incoming);

            cutIndexes.Add (leftIndex);

            for (var i = leftIndex + 1; i < incoming.ColumnCount; i++)
            {
                if (!IsNotSingular (incoming, cutIndexes))
                {
                    cutIndexes.Add (i);
                }
            }

            return CutColumns (incoming, cutIndexes);
        }

        private static int GetRightLimitIndex (DenseMatrix incoming)
        {
            List<int> cutIndexes = new List<int> ();

            // Cuts columns from the last one leftwards until the rest inverts without NaN and
            // returns that column; 1 is returned if none does.
            for (var i = incoming.ColumnCount - 1; i >= 0; i--)
            {
                cutIndexes.Add (i);

                if (IsNotSingular (incoming, cutIndexes))
                {
                    return i;
                }
            }

            return 1;
        }

        private static bool IsNotSingular (DenseMatrix incoming, List<int> cutIndexes)
        {
            var improovedMtx = CutColumns (incoming, cutIndexes);
            var transposed = improovedMtx.Transpose ();

            return !float.IsNaN (transposed.Multiply (improovedMtx).Inverse () [0, 0]);
        }

        private static DenseMatrix CutColumns (DenseMatrix incoming, List<int> cutIndexes)
        {
            var col = 0;
            var improovedMtx = new DenseMatrix (incoming.RowCount, incoming.ColumnCount - cutIndexes.Count);

            foreach (var colm in incoming.EnumerateColumnsIndexed ())
            {
                if (!cutIndexes.Contains (colm.Item1))
                {
                    improovedMtx.SetColumn (col++, colm.Item2);
                }
            }
            return improovedMtx;
        }

        private static float[,] CreateExtendedMatrix (float[,] incomings)
        {
            var linLength = incomings.GetLength (0);
            var colLength = incomings.GetLength (1);
            var extendedMatrix = new float[linLength, colLength + 1];

            for (var i = 0; i < linLength; i++)
            {
                // Column 0 of ones carries the intercept, so coefficient 0 is the constant term.
                extendedMatrix [i, 0] = 1;

                for (var j = 0; j < colLength; j++)
                {
                    extendedMatrix [i, j + 1] = incomings [i, j];
                }
            }

            return extendedMatrix;
        }

        public float GetError ()
        {
            var matrixA = DenseMatrix.OfArray (CreateExtendedMatrix (_incomings));
            var matrixB = new DenseVector (_outgoings);
            var matrixC = new DenseVector (_coefficients);

            // Residual sum of squares (Xb - y)ᵀ(Xb - y) on the full design matrix, with cut
            // coefficients counted as zero.
            Matrix<float> multip = matrixA.Multiply (matrixC.ToColumnMatrix ()).Subtract (matrixB.ToColumnMatrix ());
            return multip.Transpose ().Multiply (multip).ToArray () [0, 0];
        }

        public RegressionParameters GetParameters ()
        {
            // подсчет ошибки
            var error = GetError ();

            // SCT
            var sctSum = GetSumOfSquares (_outgoings); // Y . Y - сумма квадратов элементов выходного столбца        

            var regressorsCount = _incomings.GetLength (0); // Количество наблюдений
            var m = _incomings.GetLength (1); // Количество регрессоров

            // e.g. 50 observations and 3 regressors give n = 46.
            var n = regressorsCount - m - 1; // Степени свободы остатков
            var K = m; // Степени свободы модели
            var N = regressorsCount; // Количество наблюдений

            var sigmaSquare = error / n; // Дисперсия
            var r_square = 1 - error / sctSum; // Коэффициент детерминации
            var r_squareAdjusted = 1 - (error * (regressorsCount - 1)) / (sctSum * n); // Скорректированный коэффициент детерминации
            // F = ((SST - SSE)/K) / (SSE/n). The model counts as adequate when its cumulative
            // probability reaches 1 - 0.05, i.e. significant at the 5% level.
            var f = (sctSum - error) * n / (error * K); // F-статистика Фишера
            var fishCumul = new FisherSnedecor (m, n);
            var fSignificance = 1 - fishCumul.CumulativeDistribution (f); // Значимость статистики Фишера    
            var isAdequate = false;

            if (!float.IsNaN (f) && f > 0)
            {
                var fAdequacy = new FisherSnedecor (m, n);
                isAdequate = !(fAdequacy.CumulativeDistribution (f) < 1 - _significanceLevel);
            }

            // Coefficient variances are the diagonal of sigma² (XᵀX)⁻¹. NaN is inserted at each
            // cut column so the list again has m + 1 entries, and those columns get a p-value of
            // -1.
            List<float> diagonal = _inversedMatrix.Multiply (sigmaSquare).Diagonal ().ToList ();
            List<double> pValues;

            if (_cutIndexes != null)
            {
                foreach (int index in _cutIndexes)
                {
                    diagonal.Insert (index, float.NaN);
                }
            }

            pValues = new List<double> (m + 1);

            for (var i = 0; i < m + 1; i++)
            {
                if (float.IsNaN (diagonal [i]))
                {
                    pValues.Add (-1);
                }
                else
                {
                    // Two-sided test: the t ratio is the coefficient over its standard error, on
                    // Student t with n degrees of freedom; e.g. F = 0.99 gives p = 0.02.
                    double t = Math.Sqrt (diagonal [i]);
                    double ti = _coefficients [i] / t;
                    double F = new StudentT (0, 1, n).CumulativeDistribution (ti);
                    double pValue = 2 * (Math.Min (F, 1 - F));
                    pValues.Add (pValue);
                }
            }

            return new RegressionParameters ()
            {
                Coefficients = _coefficients,
                Error = error, // Ошибка
                ErrorFreedomDegree = n, // Степени свободы ошибки
                ModelFreedomDegree = K, // Степени свободы модели
                ObservationsCount = N, // Кол-во наблюдений
                SigmaSquare = sigmaSquare, // Дисперсия
                R_Square = r_square, // коэффициент детерминации
                R_SquareAdjusted = r_squareAdjusted, // скорректированный R-квадрат
                F = f, // F-Статистика
                FSignificance = fSignificance, // значимость статистики
                PValues = pValues.ToArray (),
                isAdequate = isAdequate // Адекватность модели
            };
        }

        private float GetSumOfSquares (float[] outgoings)
        {
            // Total sum of squares about the mean of the outcomes, not about zero.
            var dvOut = new DenseVector (outgoings);

            Vector<float> average = DenseVector.Create (outgoings.Length,
                index => { return outgoings.Average (); });

            return (dvOut - average).DotProduct (dvOut - average) ;
        }

        /* Private */
        private float[,] _incomings;
        private float[] _outgoings;
        private float[] _coefficients;
        private Matrix<float> _inversedMatrix;
        private const float _significanceLevel = 0.05f;
        private List<int> _cutIndexes;
    }
}
