using System;
using System.Collections;
namespace NeuralNets
{
	public enum FunctionType { Linear, Logsig, Tansig, Hardlim }

	//Adeline2 class
	//One neuron: a weight per input, then the bias weight, whose input is a constant 1
	public class Adeline2
	{
		public ArrayList weights;
		public FunctionType function;

		public Adeline2(ArrayList weights, FunctionType function)
		{
			this.weights = weights;
			this.function = function;
		}

		//Given the inputs (without the bias), returns f(n)
		public double Output(ArrayList input)
		{
			double n = (double) weights[weights.Count - 1];
			for(int i = 0; i < input.Count; i++)
				n += (double) weights[i] * (double) input[i];

			if(function == FunctionType.Logsig)
				return 1.0 / (1.0 + Math.Exp(-n));
			else if(function == FunctionType.Tansig)
				return Math.Tanh(n);
			else if(function == FunctionType.Hardlim)
				return n >= 0 ? 1.0 : 0.0;
			return n;
		}

		//Given the output y, returns the derivative of f for back-propagation.
		//Hardlim uses 1, so that it learns by the perceptron rule.
		public double Derivative(double y)
		{
			if(function == FunctionType.Logsig)
				return y * (1 - y);
			else if(function == FunctionType.Tansig)
				return 1 - y * y;
			return 1.0;
		}
	}
}
