/*
 * Fits an ordinary least squares regression through the normal equations. Calculate adds a column
 * of ones for the intercept and solves (XᵀX)⁻¹Xᵀy. When the inverse comes out NaN, it drops
 * columns until the matrix can be inverted, then puts zero coefficients back at the dropped
 * positions. GetError and GetSumOfSquares give the residual and total sums of squares, which
 * GetParameters packs into RegressionParameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.LinearAlgebra.Single;
using MathNet.Numerics.LinearAlgebra.Generic;

namespace RegressionCalculator
{
	public class Calculator
	{
		public float[] Calculate(float[,] incomings, float[] outgoings)
		{
			float[,] extendedIncomings = CreateExtendedMatrix(incomings);
			Matrix incoming = DenseMatrix.OfArray(extendedIncomings);
			Vector outgoing = new DenseVector(outgoings);
			Matrix<float> tr = incoming.Transpose();
			Matrix<float> pseudobackwardA = tr.Multiply((Matrix<float>)incoming).Inverse();
			// A NaN at [0,0] of the inverse is the only singularity test used here.
			List<int> cutIndexes = null;
			if (float.IsNaN(pseudobackwardA[0, 0]))
			{
				incoming = CutIncoming(incoming, out cutIndexes);
				tr = incoming.Transpose();
				pseudobackwardA = tr.Multiply((Matrix<float>)incoming).Inverse();
			}

			float[] result = pseudobackwardA.Multiply(tr).Multiply(outgoing).ToArray();
			if (null == cutIndexes)
			{
				return result;
			}

			// Indexes are inserted in ascending order so each zero lands at its original column:
			// with cuts {1} and result [a, b, c], the answer is [a, 0, b, c].
			List<float> answers = new List<float>(result);
			cutIndexes.Sort();
			for (int i = 0; i < cutIndexes.Count; i++)
			{
				answers.Insert(cutIndexes[i], 0);
			}

			return answers.ToArray();
		}

		/// <summary>
		/// Cuts the column found by GetRightLimitIndex. Each later column is then added to the cut
		/// list whenever the matrix without the columns cut so far is still singular.
		/// </summary>
		private Matrix CutIncoming(Matrix incoming, out List<int> cutIndexes)
		{
			cutIndexes = new List<int>();
			int rightLimitIndex = GetRightLimitIndex(incoming);
			cutIndexes.Add(rightLimitIndex);
			for (int i = rightLimitIndex + 1; i < incoming.ColumnCount; i++)
			{			
				if (!IsNotSingular(incoming, cutIndexes))
				{
					cutIndexes.Add(i);
				}
			}                    			
			
			return CutColumns(incoming, cutIndexes);
		}

		/// <summary>
		/// Cuts columns one by one from the last toward the first and returns the first index at
		/// which the remaining matrix can be inverted. If none can, 1 is returned.
		/// </summary>
		private int GetRightLimitIndex(Matrix incoming)
		{
			List<int> cutIndexes = new List<int>();
			for (int i = incoming.ColumnCount - 1; i >= 0; i--)
			{
				cutIndexes.Add(i);
				if (IsNotSingular(incoming, cutIndexes))
				{
					return i;
				}
			}

			return 1;
		}
		
		private bool IsNotSingular(Matrix incoming, List<int> cutIndexes)
		{
			Matrix newIncoming = CutColumns(incoming, cutIndexes);
			return !float.IsNaN(newIncoming.Transpose().Multiply((Matrix<float>)newIncoming).Inverse()[0, 0]);
		}

		private Matrix CutColumns(Matrix incoming, List<int> cutIndexes)
		{
			int j = 0;
			Matrix newIncoming = new DenseMatrix(incoming.RowCount, incoming.ColumnCount - cutIndexes.Count);
			foreach (Tuple<int, Vector<float>> indexAndSet in incoming.ColumnEnumerator())
			{
				if (!cutIndexes.Contains(indexAndSet.Item1))
				{
					newIncoming.SetColumn((j++), indexAndSet.Item2);
				}
			}

			return newIncoming;
		}

		/// <summary>
		/// Column 0 is all ones and input column j moves to j+1, so the first coefficient is the
		/// intercept; a 2x2 input becomes 2x3.
		/// </summary>
		private static float[,] CreateExtendedMatrix(float[,] incomings)
		{
			float[,] result = new float[incomings.GetLength(0), incomings.GetLength(1) + 1];

			for (int i = 0; i < incomings.GetLength(0); i++)
			{
				result[i, 0] = 1;
				for (int j = 0; j < incomings.GetLength(1); j++)
				{
					result[i, j + 1] = incomings[i, j];
				}
			}

			return result;
		}

		public float GetError(float[,] incomings, float[] outgoings, float[] coefficients)
		{
			float[,] extendedIncomings = CreateExtendedMatrix(incomings);

			Matrix incoming = DenseMatrix.OfArray(extendedIncomings);
			Vector outgoing = new DenseVector(outgoings);
			Vector coefficient = new DenseVector(coefficients);

			// This is the residual vector Xb − y; its transpose times itself gives the residual
			// sum of squares.
			Matrix<float> diff = incoming
				.Multiply(coefficient.ToColumnMatrix())
				.Subtract(outgoing.ToColumnMatrix());

			return diff.Transpose().Multiply(diff).ToArray()[0, 0];
		}

		public float GetError(float[,] incomings, float[] outgoings)
		{
			return GetError(incomings, outgoings, Calculate(incomings, outgoings));
		}

		public RegressionParameters GetParameters(float[,] incomings, float[] outgoings)
		{
			return GetParameters(incomings, outgoings, Calculate(incomings, outgoings));
		}

		public RegressionParameters GetParameters(float[,] incomings, float[] outgoings, float[] coefficients)
		{
			// The column count passed on is that of the raw inputs, without the intercept column.
			return new RegressionParameters(
					GetError(incomings, outgoings, coefficients),
					GetSumOfSquares(outgoings),
					incomings.GetLength(0),
					incomings.GetLength(1));
		}
	
		private float GetSumOfSquares(float[] outgoings)
		{
			Vector outgoing = new DenseVector(outgoings);
			// Every entry holds the mean of outgoings, and the dot product of the deviations gives
			// the total sum of squares; for example, 1, 2, 3 gives 2.
			Vector average = DenseVector.Create(outgoings.Length, index => outgoings.Average());

			return (outgoing - average).DotProduct((outgoing - average));
		}	
	}
}
