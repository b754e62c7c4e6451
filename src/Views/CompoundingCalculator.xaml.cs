/*
 * Three independent button handlers each parse their tab's text boxes, apply a compound-growth
 * formula and write either the formatted result or the exception message into that tab's result
 * text; rates are entered as percentages and divided by 100.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace BrilaNor.Views
{
    public partial class CompoundingCalculator : Window
    {
        public CompoundingCalculator()
        {
            InitializeComponent();
        }

        // Tab 1: Long-Term Rate from Short-Term Rate
        private void CalculateTab1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                double shortTermRate = double.Parse(ShortTermRate1.Text);
                // int.Parse rejects a fractional count such as 2.5, and the catch then shows that
                // message as the result.
                int numberOfShorterTerms = int.Parse(NumberOfShorterTerms1.Text);

                // 1% for 12 terms gives 1.01^12 − 1 ≈ 0.1268, shown as 12.68%.
                double longTermRate = (Math.Pow(1 + shortTermRate / 100, numberOfShorterTerms) - 1) * 100;

                ResultLabel1.Text = $"{longTermRate:0.00}%";
            }
            catch (Exception ex)
            {
                ResultLabel1.Text = "Error: " + ex.Message;
            }
        }

        // Tab 2: Time-Weighted Rate of Return (TWRR)
        private void CalculateTab2_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                double startingValue = double.Parse(StartingValue2.Text);
                double endingValue = double.Parse(EndingValue2.Text);
                int timePeriods = int.Parse(NumberOfTimePeriods2.Text);

                // Takes the nth root of overall growth: 100 to 121 over 2 periods gives sqrt(1.21)
                // − 1 = 0.10, shown as 10.00%. A zero starting value divides to infinity without
                // throwing, so no error text appears.
                double twrr = (Math.Pow(endingValue / startingValue, 1.0 / timePeriods) - 1) * 100;

                ResultLabel2.Text = $"{twrr:0.00}%";
            }
            catch (Exception ex)
            {
                ResultLabel2.Text = "Error: " + ex.Message;
            }
        }

        // Tab 3: Future Value Calculation
        private void CalculateTab3_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                double startingValue = double.Parse(StartingValue3.Text);
                double shortTermRate = double.Parse(ShortTermRate3.Text);
                int numberOfShorterTerms = int.Parse(NumberOfShorterTerms3.Text);
                
                // 1000 at 10% for 2 terms gives 1210.00, with no percent sign since the result is
                // an amount.
                double futureValue = startingValue * Math.Pow(1 + shortTermRate / 100, numberOfShorterTerms);

                ResultLabel3.Text = $"{futureValue:0.00}";
            }
            catch (Exception ex)
            {
                ResultLabel3.Text = "Error: " + ex.Message;
            }
        }
    }
}
