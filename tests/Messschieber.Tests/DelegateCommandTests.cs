/*
 * xUnit tests for DelegateCommand. Execute runs the action, CanExecute is true with no predicate
 * and otherwise follows the predicate, and CanExecuteChanged fires after Execute only when the
 * third constructor argument asks for it.
 */
using Xunit;

namespace seltemex.messschieber.Tests;

public class DelegateCommandTests
{
    [Fact]
    public void ExecuteRunsTheActionAndCanExecuteIsTrueWithoutPredicate()
    {
        var runs = 0;
        var command = new DelegateCommand(() => runs++);

        command.Execute(null);

        Assert.Equal(1, runs);
        Assert.True(command.CanExecute(null));
    }

    [Fact]
    public void CanExecuteFollowsThePredicate()
    {
        var allowed = false;
        var command = new DelegateCommand(() => { }, () => allowed);

        Assert.False(command.CanExecute(null));
        // The predicate captures allowed, so changing it alters the next CanExecute result on the
        // same command.
        allowed = true;
        Assert.True(command.CanExecute(null));
    }

    [Theory]
    [InlineData(false, 0)]
    [InlineData(true, 1)]
    public void CanExecuteChangedIsRaisedAfterExecuteOnlyWhenAsked(bool raiseAuto, int expected)
    {
        var raised = 0;
        var command = new DelegateCommand(() => { }, null, raiseAuto);
        command.CanExecuteChanged += (sender, args) => raised++;

        command.Execute(null);

        Assert.Equal(expected, raised);
    }
}
