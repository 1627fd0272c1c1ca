/*
 * Reads command-line options, loads sample tokens from a .in file or an inline string, and turns
 * each drink's raw values into volume proportions with six derived features appended. With "-test"
 * it loads a saved network and tests it on those samples. Otherwise it builds a randomly weighted
 * network from the layer spec in the "-nn" file, then trains and saves it. Feature lists pass
 * through propDrink and then addFeatures in that order, and the resulting width sets the first
 * layer's weight count in generateNetwork.
 */
using System;
using System.IO;
using System.Collections;
using NeuralNets;
namespace BPBar
{
	class Program
	{
		//Program class
		//Reads Input files and starts training
		[STAThread]
		static void Main(string[] args)
		{
			// With no arguments only the usage is printed; "-test" tests a saved network, else the
			// network given by "-nn" is trained and saved to "cocktails.bp".
			ArrayList argList = new ArrayList(args);
			int noArgs = argList.Count;

			if(noArgs == 0)
			{
				Console.WriteLine("*** Usage: BPBar.exe [-n <double>] [-e <double>] [-l <int>] [-f <int>]");
				Console.WriteLine("***                    [-t <int>] -i (<input file>.in | <input stream>)");				
				Console.WriteLine("***");
				Console.WriteLine("***  -n <double>: Float for the learning rate. (Default = 0.01)");
				Console.WriteLine("***  -e <double>: Float indicating the MSE goal. (Default = 0.0001)");
				Console.WriteLine("***  -l <int>: Max number of training epochs. (Default = 500)");
				Console.WriteLine("***  -m <int>: Training mode (Default = 0 on-line, 1 batch)");
				Console.WriteLine("***  -t <int>: Trace output. A positive int corresponds to detailed output. (Default = 0)");
				Console.WriteLine("***  -nn <input file>.nn: Valid neural network file.");
				Console.WriteLine("***  -i <input file>.in: Valid *.in file");
				Console.WriteLine("***  -i <input stream>: Input stream of values in the proper Assign4 specification.");
			}
			else
			{
				//Parse arguments
				double learnRate = 0.01;
				double mseGoal = 0.0001;
				int maxEpochs = 500;
				int func = 0;
				int trainingMode = 0;
				int traceOut = 0;
				TrainingMode mode = TrainingMode.OnLine;
				ArrayList list = new ArrayList();
				// Each option is found by its first occurrence, and its value is taken from the
				// very next argument.
				if(argList.Contains("-n"))
				{
					int index = argList.IndexOf("-n");
					learnRate = Convert.ToDouble(argList[index + 1]);
				}
				if(argList.Contains("-e"))
				{
					int index = argList.IndexOf("-e");
					mseGoal = Convert.ToDouble(argList[index + 1]);
				}
				if(argList.Contains("-l"))
				{
					int index = argList.IndexOf("-l");
					maxEpochs = Convert.ToInt32(argList[index + 1]);
				}
				if(argList.Contains("-m"))
				{
					int index = argList.IndexOf("-m");
					trainingMode = Convert.ToInt32(argList[index + 1]);
					// Values of "-m" other than 0 or 1 leave the mode at on-line.
					if (trainingMode == 0)
						mode = TrainingMode.OnLine;
					else if (trainingMode == 1)
						mode = TrainingMode.Batch;
				}
				if(argList.Contains("-f"))
				{
					int index = argList.IndexOf("-f");
					// In this method, func only selects which function name is printed before
					// training.
					func = Convert.ToInt32(argList[index + 1]);
				}
				if(argList.Contains("-t"))
				{
					int index = argList.IndexOf("-t");
					traceOut = Convert.ToInt32(argList[index + 1]);
				}
				if(argList.Contains("-nn"))
				{
					int index = argList.IndexOf("-nn");
					string nnArgs = (string) argList[index + 1];
					string[] nnFile = parseFile(nnArgs, ".nn");
					if(nnFile == null)
						return;
					// The .nn tokens form a flat list of pairs: an activation name, then a neuron
					// count.
					list = new ArrayList(nnFile);
				}
				
				// With "-test" given, this branch reads "test.in" whatever follows "-i".
				if(argList.Contains("-i"))
				{
					int index = argList.IndexOf("-i");
					string inputArgs = (string) argList[index + 1];
					if(argList.Contains("-test"))
						inputArgs = "test.in";

					string[] inputTokens;
					
					//Input / Output Dimensions [smaller # of samples, dim]
					//index 0 -> # of samples
					//index 1 -> dim
					int noSamples = 1;
					int dim = 0;
					if(inputArgs.ToLower().EndsWith(".in"))
						inputTokens = parseFile(inputArgs, ".in");
					else 
					{
						//Parse the input stream.
						string[] tempArray = inputArgs.Split(' ');
						ArrayList temp = new ArrayList();
						foreach(string str in tempArray)
							if(str != "")
								temp.Add(str);
						
						inputTokens = (string[])temp.ToArray(typeof(string));
					}
						
					
					// Token 0 is the sample count and token 1 is the per-sample dimension; the
					// samples follow from token 2.
					noSamples = Convert.ToInt32(inputTokens[0]);
					dim = Convert.ToInt32(inputTokens[1]);

					ArrayList allFeatureValues = new ArrayList();
					ArrayList allDesiredValues = new ArrayList();
					// Each sample takes dim+1 tokens, the desired value first. For example, with
					// dim=3 the samples start at tokens 2, 6, 10 and so on.
					for(int i = 2, j = 0; i < inputTokens.Length; i += (dim+1), j++)
					{
						ArrayList desired = new ArrayList();
						// Each desired value is wrapped in a one-element list, giving a
						// single-output target per sample.
						desired.Add(Convert.ToDouble(inputTokens[i]));
						allDesiredValues.Add(desired);
							
						ArrayList tempList = new ArrayList();
						for(int k = i+1; k <= i + dim; k++)
							if(k < inputTokens.Length)
								tempList.Add(Convert.ToDouble(inputTokens[k]));
							else
							{
								Console.WriteLine("Last sample did not have enough values, aborting.");
								return;
							}
						
						//tempList now contains the feature values for 1 drink. Calc proportions.
						ArrayList features = propDrink(tempList);
						// addFeatures extends the same list in place, so the six extra features
						// are derived from proportions rather than raw volumes.
						addFeatures(features);
						allFeatureValues.Add(features);
						
					}
					
					// Test network
					if (argList.Contains("-test")) {
						index = argList.IndexOf("-test");
						// The saved network's file name is the argument that follows "-test".
						string cocktailsAssg = (string) argList[index + 1];
						
						BackProp net = new BackProp(cocktailsAssg);
						Console.WriteLine("Testing neural network on input samples");
						net.Test(allFeatureValues, allDesiredValues);
					}
					else {
						if(func == 0)
							Console.WriteLine("Function is linear");
						else
							Console.WriteLine("Function is logistic");

						Console.WriteLine("Learning rate is " + learnRate.ToString("#0.0000"));
						Console.WriteLine("MSE goal is " + mseGoal.ToString("0.0000"));
					
						Console.WriteLine("Input dimension (not counting bias): " + dim);
						Console.WriteLine("Samples (with desired output first) are:");

						for(int i=0; i<allFeatureValues.Count; i++)
						{
							Console.Write("Desired: "+((ArrayList) allDesiredValues[i])[0]+", Inputs: ");
							foreach(double input in (ArrayList) allFeatureValues[i])
								Console.Write(input + " ");

							Console.Write("\n");
						}
		
						// The layer sizes come from the .nn pairs, and the first layer's weight
						// count comes from the feature width of the first sample.
						ArrayList neuralNet = generateNetwork(list, allFeatureValues);
						BackProp net = new BackProp(neuralNet, allFeatureValues, allDesiredValues);
						net.Train(learnRate, maxEpochs, mseGoal, mode, traceOut);
						net.Save("cocktails");
					}
				}
				else
				{
					Console.WriteLine("Error, no input was given!");
					return;
				}
				Console.WriteLine("Press ENTER to exit...");
				Console.ReadLine();
			}
		}


		//Given a string, returns a list of tokens.
		static string[] parseInput(string input)
		{
			// Splits on spaces and tabs and drops the empty tokens that runs of delimiters
			// produce.
			char[] delim = new char[] {' ','\t'};
			string[] tokens = input.Split(delim);
			
			ArrayList tempList = new ArrayList();
			foreach(string a in tokens)
				if(a != "")
					tempList.Add(a);

			tokens = (string[])tempList.ToArray(typeof(string));
			return tokens;
		}

		//Given an ArrayList of input features, returns a new ArrayList containing the proprotions by volume of the features
		static ArrayList propDrink(ArrayList input)
		{
			ArrayList newList = new ArrayList();
			// The last six entries are treated as garnish counts, and everything before them as
			// ingredient volumes.
			int noFeatures = input.Count - 6;
			double sum = 0;
			for(int i=0; i < noFeatures; i++)
				sum += (double) input[i];

			//Now sum holds the volume of the drink (except for the garnishes)
			//Step 2, determine how much extra leeway we have
			int noGarnish = 0;
			for(int i = noFeatures; i < input.Count; i++)
				noGarnish += Convert.ToInt32(input[i]);

			// Each garnish adds 5% of the liquid volume to the total. For example, volumes 2, 1
			// and 1 with two garnishes give 4 + 2*0.05*4 = 4.4, so the first proportion is 2/4.4 ≈
			// 0.4545.
			sum += noGarnish * 0.05 * sum;

			for(int i = 0; i < noFeatures; i++)
			{
				newList.Add((double) input[i] / sum);
			}

			for(int i = noFeatures; i < input.Count; i++)
			{
				// A garnish slot becomes a flat 0.05 if its count is positive, whatever the count,
				// and 0 otherwise.
				if(Convert.ToInt32(input[i]) > 0)
					newList.Add(0.05);
				else
					newList.Add(0.0);
			}
			return newList;
		}

		//Given a drink, adds the 6 additional features.
		static void addFeatures(ArrayList input)
		{
			// Indexes 0-4 are summed as spirits, 5-10 as liquors and 11-21 as mixers, and 22-27
			// are only counted. The input therefore needs at least 28 entries.
			double base1 = 0;
			double base2 = 0;
			double base3 = 0;
			double noBases = 0;
			double noMixers = 0;
			double noIngredients = 0;

			// count and sum spirits
			for(int i = 0; i < 5; i++) {
				double volume = Convert.ToDouble(input[i]);
				if (volume > 0) {
					base1 += volume;
					noBases += 1;
					noIngredients += 1;
				}
			}
			// count and sum liquors
			for(int i = 5; i < 11; i++) {
				double volume = Convert.ToDouble(input[i]);
				if (volume > 0) {
					base2 += volume;
					noBases += 1;
					noIngredients += 1;
				}
			}
			// count and sum mixers
			for(int i = 11; i < 22; i++) {
				double volume = Convert.ToDouble(input[i]);
				if (volume > 0) {
					base3 += volume;
					noMixers += 1;
					noIngredients += 1;
				}
			}
			// count garnish
			for(int i = 22; i < 28; i++) {
				double volume = Convert.ToDouble(input[i]);
				if (volume > 0) {
					// Garnishes count toward noMixers and noIngredients but add no volume to any
					// of the sums.
					noMixers += 1;
					noIngredients += 1;
				}
			}
				
			// Appended in a fixed order: three volume sums, then the base, mixer and ingredient
			// counts. Later layers see them as the last six inputs.
			input.Add(base1);
			input.Add(base2);
			input.Add(base3);
			input.Add(noBases);
			input.Add(noMixers);
			input.Add(noIngredients);
		}

		static string[] parseFile(string filepath, string extension)
		{
			string valueStream = "";
			
			// The extension check is case-insensitive on the path. On a mismatch a message is
			// printed and null is returned, and Main treats null as a reason to stop.
			if(filepath.ToLower().EndsWith(extension))
			{
				TextReader tr = new StreamReader(filepath);
				string next;
				while((next = tr.ReadLine()) != null)
					valueStream += next + " ";

				// The trailing spaces added by the join are stripped before tokenizing.
				while(valueStream[valueStream.Length-1] == ' ')
					valueStream = valueStream.Substring(0,valueStream.Length-1);
				
				tr.Close();
			}
			else
			{
				Console.WriteLine("Extension does not match!");
				return null;
			}

			//Now parse the value stream.
			char[] delim = new char[] {' ','\t'};
			string[] tokens = valueStream.Split(delim);
			
			ArrayList tempList = new ArrayList();
			foreach(string a in tokens)
				if(a != "")
					tempList.Add(a);

			tokens = (string[])tempList.ToArray(typeof(string));
			return tokens;
		}

		// Build network architecture / weights
		static ArrayList generateNetwork(ArrayList neuralNet, ArrayList x_array) {
			ArrayList network = new ArrayList();

			// The extra 1 is a bias input, so each first-layer neuron gets one weight per feature
			// plus one.
			int prevNeurons = ((ArrayList)x_array[0]).Count + 1;
			
			// Construct layers
			for (int i=0; i < neuralNet.Count; i += 2) {
				ArrayList layer = new ArrayList();
				string activation = neuralNet[i] as string;
				FunctionType activationFunc = FunctionType.Linear;

				// An unrecognized activation name falls back to Linear.
				if (activation.Equals("linear"))
					activationFunc = FunctionType.Linear;
				else if (activation.Equals("logsig"))
					activationFunc = FunctionType.Logsig;
				else if (activation.Equals("tansig"))
					activationFunc = FunctionType.Tansig;
				else if (activation.Equals("hardlim"))
					activationFunc = FunctionType.Hardlim;

				int numNeurons = Convert.ToInt32(neuralNet[i+1]);

				for (int j = 0; j < numNeurons; j++) {
					layer.Add(new Adeline2(new ArrayList(generateWeights(prevNeurons)), activationFunc));
				}

				// The next layer's weight count is this layer's size plus a bias. For example,
				// with 34 features and the spec "logsig 5 linear 1", the layers get 5 neurons of
				// 35 weights and 1 neuron of 6 weights.
				prevNeurons = numNeurons + 1;

				// Push layer
				network.Add(layer);
			}

			return network;
		}

		/// <summary>
		/// One shared generator serves every generateWeights call, so all weights come from a
		/// single sequence.
		/// </summary>
		static Random rand = new Random();

		// Generate an array of weights
		static double[] generateWeights(int length) {
			double[] weights = new double[length];

			for (int i = 0; i < weights.Length; i++)
				weights[i] = rand.NextDouble() * 0.1 * Math.Pow(-1,rand.Next() % 2);

			return weights;
		}
	}
}
