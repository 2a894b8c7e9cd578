using System.Linq;
using System.Threading.Tasks;
using Alvario.Common.TerminationProcesses.ViewModel;
using Alvario.Infrastructure.Base;
using Alvario.Infrastructure.TerminationProcesses;
using Alvario.Infrastructure.TerminationProcesses.Enums;
using Xunit;

namespace Tests.AlvarioCommon
{
    public class TerminationAlertTests
    {
        /// <summary>
        /// Keeper stands in for a bundle: ForceQuit reports whether its processes closed, and Skip
        /// counts its calls.
        /// </summary>
        private class Keeper : IProcessesBundleKeeper
        {
            private readonly bool closes;

            public Keeper(bool closes)
            {
                this.closes = closes;
            }

            public int Skips { get; private set; }

            public Task<bool> ForceQuit()
            {
                return Task.FromResult(closes);
            }

            public Task Skip()
            {
                Skips++;
                return Task.FromResult(0);
            }
        }

        [Fact]
        public void ForceQuitMarksTheBundleThatStaysAndTheAlertClosesWhenNoBundleIsLeft()
        {
            var closing = new Keeper(true);
            var staying = new Keeper(false);
            var alert = new TerminationAlertViewModel(new[] { closing, staying });
            var closed = 0;
            alert.CloseCommand = new CommandModel(_ => closed++);

            Assert.True(alert.ForceQuitAllCommand.CanExecute(null));
            alert.ForceQuitAllCommand.Execute(null);

            // A bundle that did not close keeps the alert in Start and shows its information
            // message; the bundle that closed does not.
            Assert.Equal(TerminationAlertState.Start, alert.AlertState);
            Assert.Equal(new[] { false, true }, alert.BundleViewModels.Select(bundle => bundle.IsShowInformationMessage));

            // The close command fires only once the last bundle has been removed.
            alert.Remove(closing);
            Assert.Equal(0, closed);
            alert.Remove(staying);

            Assert.Equal(TerminationAlertState.ProcessesHaveBeenClosed, alert.AlertState);
            Assert.Equal(1, closed);
        }

        [Fact]
        public void SkipAllSkipsEveryBundle()
        {
            var first = new Keeper(true);
            var second = new Keeper(true);
            var alert = new TerminationAlertViewModel(new[] { first, second });

            alert.SkipAllCommand.Execute(null);

            Assert.Equal(TerminationAlertState.ProcessesForSkip, alert.AlertState);
            Assert.Equal(new[] { 1, 1 }, new[] { first.Skips, second.Skips });
            // Skipping every bundle still leaves force quit available.
            Assert.True(alert.ForceQuitAllCommand.CanExecute(null));
        }
    }
}
