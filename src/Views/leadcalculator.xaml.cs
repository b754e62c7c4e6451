/*
 * Combines several polls of a two-candidate race into one sample-weighted average and turns the
 * gap into a probability that candidate A leads. Poll tabs are built in code and sit between the
 * Results tab at index 0 and a trailing Add Poll tab; selecting the add tab creates a new poll.
 * CalculateButton_Click reads each poll's text boxes by child position, adds up the three fields,
 * and passes the averages to DoMath, which uses Normald for the normal probability.
 * ResetButton_Click rebuilds the two fixed tabs and rewires their buttons and result text block.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace BrilaNor.Views
{
    /// <summary>
    /// Interaction logic for LeadCalculator.xaml
    /// </summary>
    public partial class LeadCalculator : Window
    {
        /// <summary>
        /// Running totals that each Calculate click resets: the sums of percentage times sample
        /// size, and the summed sample size used as the divisor.
        /// </summary>
        private double weightedSumA = 0;
        private double weightedSumB = 0;
        private double totalSampleSize = 0;

        public LeadCalculator()
        {
            InitializeComponent();
        }

        private void PollTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The last tab is always "Add Poll". Selecting it inserts a new poll tab in front of
            // it and selects that tab. Because selection moves straight away, the add tab is never
            // left selected. With fewer than two tabs, as while Reset rebuilds them, there is no
            // add tab yet, so nothing is added.
            if (PollTabControl.Items.Count > 1 && PollTabControl.SelectedIndex == PollTabControl.Items.Count - 1)
            {
                AddPollTab();
            }
        }

        private void AddPollTab()
        {
            // With only Results and Add Poll present, Count is 2 and the header is "Poll 1".
            TabItem newTab = new TabItem
            {
                Header = $"Poll {PollTabControl.Items.Count - 1}",
                Content = CreatePollContent()
            };
            // Inserting before the last index keeps Add Poll at the end.
            PollTabControl.Items.Insert(PollTabControl.Items.Count - 1, newTab);
            PollTabControl.SelectedItem = newTab;
        }

        /// <summary>
        /// The child order is label, box, label, box, label, box. CalculateButton_Click reads the
        /// boxes at positions 1, 3 and 5, so adding or reordering children here must change those
        /// indexes too.
        /// </summary>
        private StackPanel CreatePollContent()
        {
            var panel = new StackPanel { Margin = new Thickness(10) };

            panel.Children.Add(new TextBlock { Text = "Enter polling % for Candidate A:" });
            TextBox pollPercentageA = new TextBox { Width = 200 };
            panel.Children.Add(pollPercentageA);

            panel.Children.Add(new TextBlock { Text = "Enter polling % for Candidate B:", Margin = new Thickness(0, 10, 0, 0) });
            TextBox pollPercentageB = new TextBox { Width = 200 };
            panel.Children.Add(pollPercentageB);

            panel.Children.Add(new TextBlock { Text = "Enter sample size:", Margin = new Thickness(0, 10, 0, 0) });
            TextBox sampleSize = new TextBox { Width = 200 };
            panel.Children.Add(sampleSize);

            return panel;
        }

        private void CalculateButton_Click(object sender, RoutedEventArgs e)
        {
            weightedSumA = 0;
            weightedSumB = 0;
            totalSampleSize = 0;

            // Starts at 1 and stops before the last item, which skips the Results tab and the Add
            // Poll tab.
            for (int i = 1; i < PollTabControl.Items.Count - 1; i++)
            {
                TabItem tab = PollTabControl.Items[i] as TabItem;
                if (tab != null)
                {
                    StackPanel panel = tab.Content as StackPanel;
                    if (panel != null)
                    {
                        TextBox pollPercentageA = panel.Children[1] as TextBox;
                        TextBox pollPercentageB = panel.Children[3] as TextBox;
                        TextBox sampleSize = panel.Children[5] as TextBox;

                        // A poll is skipped silently unless all three fields parse and are
                        // positive.
                        if (pollPercentageA != null && pollPercentageB != null && sampleSize != null &&
                            double.TryParse(pollPercentageA.Text, out double percentageA) &&
                            double.TryParse(pollPercentageB.Text, out double percentageB) &&
                            double.TryParse(sampleSize.Text, out double size) &&
                            percentageA > 0 && percentageB > 0 && size > 0)
                        {
                            // Polls of 50/45 with 400 people and 48/47 with 600 give weightedSumA
                            // = 20000 + 28800 = 48800; divided by the total of 1000, that is a
                            // share of 48.8.
                            weightedSumA += percentageA * size;
                            weightedSumB += percentageB * size;
                            totalSampleSize += size;
                        }
                    }
                }
            }

            if (totalSampleSize > 0)
            {
                double weightedShareA = weightedSumA / totalSampleSize;
                double weightedShareB = weightedSumB / totalSampleSize;
                // Only the probability is displayed.
                var (probability, uBound, lBound) = DoMath(weightedShareA, weightedShareB, totalSampleSize);
                ResultTextBlock.Text = $"Probability of Candidate A actually being in the lead: {probability}%";
            }
            else
            {
                // Reached whenever no poll passed the checks, not only when no poll tab exists.
                MessageBox.Show("Please add at least one poll.");
            }
        }

        private void ResetButton_Click(object sender, RoutedEventArgs e)
        {
            PollTabControl.Items.Clear();
            TabItem resultTab = new TabItem
            {
                Header = "Results",
                Content = new StackPanel
                {
                    Margin = new Thickness(10),
                    Children =
                    {
                        new Button
                        {
                            Name = "CalculateButton",
                            Content = "Calculate Probability",
                            Width = 200,
                            Margin = new Thickness(0, 0, 0, 10)
                        },
                        new Button
                        {
                            Name = "ResetButton",
                            Content = "Reset All Polls",
                            Width = 200,
                            Margin = new Thickness(0, 0, 0, 10)
                        },
                        new TextBlock
                        {
                            Name = "ResultTextBlock",
                            Margin = new Thickness(20, 10, 0, 0)
                        }
                    }
                }
            };

            ((Button)((StackPanel)resultTab.Content).Children[0]).Click += CalculateButton_Click;
            ((Button)((StackPanel)resultTab.Content).Children[1]).Click += ResetButton_Click;
            // The field is pointed at the new text block, because Clear removed the one it held;
            // results would otherwise go to a block no longer shown.
            ResultTextBlock = (TextBlock)((StackPanel)resultTab.Content).Children[2];

            TabItem addTab = new TabItem
            {
                Header = "Add Poll",
                Content = new TextBlock { Text = "Click here to add a new poll", HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center }
            };

            PollTabControl.Items.Add(resultTab);
            PollTabControl.Items.Add(addTab);
        }

        // https://www.omnicalculator.com/statistics/p-value#how-to-calculate-p-value
        private (double, double, double) DoMath(double a, double b, double c)
        {
            // a and b are percentages and c is the total sample size; the positive checks in the
            // caller keep the divisor above zero. For a = 52, b = 48, c = 1000: combinedShare is
            // 1.0, standardError is sqrt((1 - 0.0016) / 1000) ≈ 0.0316, z ≈ 0.04 / 0.0316 ≈ 1.27,
            // and the probability is about 89.7. The bounds come out near 10.2 and -2.2.
            double combinedShare = 0.01 * a + 0.01 * b;
            // The standard error of the difference in shares, computed within the two-candidate
            // subsample of size combinedShare * c.
            double standardError = Math.Sqrt((a * 0.01 + b * 0.01 - Math.Pow(a * 0.01 - b * 0.01, 2)) / (combinedShare * c));
            double upperBound = Math.Abs(a - b) + standardError * 1.96 * 100 + 0.5 / (combinedShare * c);
            double lowerBound = Math.Abs(a - b) - standardError * 1.96 * 100 - 0.5 / (combinedShare * c);
            // The z value keeps the sign of a - b, so the probability falls below 50 when B polls
            // higher. The bounds instead start from the absolute gap in points.
            return (Math.Round(Normald((a - b) * 0.01 / standardError) * 100, 2), Math.Round(upperBound, 1), Math.Round(lowerBound, 1));
        }

        // https://stackoverflow.com/questions/19647482/normal-distribution-pnorm-in-c-sharp
        private double Normald(double x)
        {
            // Approximates the standard normal cumulative probability. The density d times a
            // polynomial in t gives the tail area beyond |x|, and for positive x that area is
            // subtracted from 1. At x = 0, t is 1 and the result is about 0.5.
            double t = 1d / (1d + 0.2316419 * Math.Abs(x));
            double d = 0.398942280401 * Math.Exp(-x * x / 2d);
            double probability = d * t * (0.31938153 + t * (-0.356563782 + t * (1.781477937 + t * (-1.821255978 + t * 1.330274429))));
            if (x > 0d)
                probability = 1d - probability;
            return probability;
        }
    }
}
