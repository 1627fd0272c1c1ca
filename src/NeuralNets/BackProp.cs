using System;
using System.IO;
using System.Collections;
namespace NeuralNets
{
	public enum TrainingMode { OnLine, Batch }

	//BackProp class
	//A network of layers of Adeline2, first layer first, trained by back-propagation
	public class BackProp
	{
		ArrayList network;
		ArrayList x;
		ArrayList d;

		//x[i] holds the features of sample i, d[i] its desired outputs
		public BackProp(ArrayList network, ArrayList x, ArrayList d)
		{
			this.network = network;
			this.x = x;
			this.d = d;
		}

		//Reads a network written by Save
		public BackProp(string file)
		{
			network = new ArrayList();
			TextReader tr = new StreamReader(file);
			string next;
			while((next = tr.ReadLine()) != null)
			{
				//Layer line: <FunctionType> <neurons> <weights per neuron>
				string[] header = next.Split(' ');
				FunctionType function = (FunctionType) Enum.Parse(typeof(FunctionType), header[0]);
				ArrayList layer = new ArrayList();
				for(int j = 0; j < Convert.ToInt32(header[1]); j++)
				{
					ArrayList weights = new ArrayList();
					foreach(string w in tr.ReadLine().Split(' '))
						weights.Add(Convert.ToDouble(w));
					layer.Add(new Adeline2(weights, function));
				}
				network.Add(layer);
			}
			tr.Close();
		}

		public void Train(double learnRate, int maxEpochs, double mseGoal, TrainingMode mode, int traceOut)
		{
			//changes[layer][neuron][weight]
			double[][][] changes = new double[network.Count][][];
			for(int l = 0; l < network.Count; l++)
			{
				ArrayList layer = (ArrayList) network[l];
				changes[l] = new double[layer.Count][];
				for(int j = 0; j < layer.Count; j++)
					changes[l][j] = new double[((Adeline2) layer[j]).weights.Count];
			}

			double mse = 0;
			int epoch = 0;
			while(epoch < maxEpochs)
			{
				mse = 0;
				for(int i = 0; i < x.Count; i++)
				{
					mse += backward(forward((ArrayList) x[i]), (ArrayList) d[i], learnRate, changes);
					//On-line changes the weights after each sample
					if(mode == TrainingMode.OnLine)
						apply(changes);
				}
				//Batch applies the summed changes once, at the end of the epoch
				if(mode == TrainingMode.Batch)
					apply(changes);

				mse /= x.Count;
				epoch++;
				if(traceOut > 0)
					Console.WriteLine("Epoch " + epoch + ", MSE: " + mse);
				if(mse <= mseGoal)
					break;
			}
			Console.WriteLine("Training stopped after " + epoch + " epochs, MSE: " + mse);
		}

		//Writes the network to name + ".bp"
		public void Save(string name)
		{
			TextWriter tw = new StreamWriter(name + ".bp");
			foreach(ArrayList layer in network)
			{
				Adeline2 first = (Adeline2) layer[0];
				tw.WriteLine(first.function + " " + layer.Count + " " + first.weights.Count);
				foreach(Adeline2 neuron in layer)
				{
					string[] weights = new string[neuron.weights.Count];
					for(int k = 0; k < weights.Length; k++)
						weights[k] = ((double) neuron.weights[k]).ToString("R");
					tw.WriteLine(String.Join(" ", weights));
				}
			}
			tw.Close();
		}

		//Prints the network's output for each sample, then the MSE
		public void Test(ArrayList x, ArrayList d)
		{
			double mse = 0;
			for(int i = 0; i < x.Count; i++)
			{
				ArrayList outputs = forward((ArrayList) x[i]);
				ArrayList y = (ArrayList) outputs[outputs.Count - 1];
				ArrayList desired = (ArrayList) d[i];
				Console.Write("Sample " + (i + 1) + ", Desired:");
				foreach(double value in desired)
					Console.Write(" " + value);
				Console.Write(", Output:");
				for(int j = 0; j < y.Count; j++)
				{
					Console.Write(" " + y[j]);
					double e = (double) desired[j] - (double) y[j];
					mse += e * e;
				}
				Console.Write("\n");
			}
			Console.WriteLine("MSE: " + mse / x.Count);
		}

		//Returns the outputs of every layer, the sample itself first
		ArrayList forward(ArrayList input)
		{
			ArrayList outputs = new ArrayList();
			outputs.Add(input);
			foreach(ArrayList layer in network)
			{
				ArrayList output = new ArrayList();
				foreach(Adeline2 neuron in layer)
					output.Add(neuron.Output(input));
				outputs.Add(output);
				input = output;
			}
			return outputs;
		}

		//Adds learnRate * delta * input to the changes of every weight; returns the squared output error
		double backward(ArrayList outputs, ArrayList desired, double learnRate, double[][][] changes)
		{
			double error = 0;
			double[] delta = null;
			for(int l = network.Count - 1; l >= 0; l--)
			{
				ArrayList layer = (ArrayList) network[l];
				ArrayList input = (ArrayList) outputs[l];
				ArrayList y = (ArrayList) outputs[l + 1];
				double[] layerDelta = new double[layer.Count];
				for(int j = 0; j < layer.Count; j++)
				{
					double sum = 0;
					if(l == network.Count - 1)
					{
						//Output layer: the error
						sum = (double) desired[j] - (double) y[j];
						error += sum * sum;
					}
					else
					{
						//Hidden layer: the deltas of the layer after it, through their weights from neuron j
						ArrayList after = (ArrayList) network[l + 1];
						for(int m = 0; m < after.Count; m++)
							sum += delta[m] * (double) ((Adeline2) after[m]).weights[j];
					}
					layerDelta[j] = sum * ((Adeline2) layer[j]).Derivative((double) y[j]);

					//The bias weight is last, its input a constant 1
					for(int k = 0; k < input.Count; k++)
						changes[l][j][k] += learnRate * layerDelta[j] * (double) input[k];
					changes[l][j][input.Count] += learnRate * layerDelta[j];
				}
				delta = layerDelta;
			}
			return error;
		}

		//Adds the changes to the weights, and clears them
		void apply(double[][][] changes)
		{
			for(int l = 0; l < network.Count; l++)
				for(int j = 0; j < changes[l].Length; j++)
				{
					ArrayList weights = ((Adeline2) ((ArrayList) network[l])[j]).weights;
					for(int k = 0; k < weights.Count; k++)
					{
						weights[k] = (double) weights[k] + changes[l][j][k];
						changes[l][j][k] = 0;
					}
				}
		}
	}
}
