/*
 * Wraps a pair of delegates as an ICommand so view-model actions can be bound to buttons. A
 * missing predicate means the command can always execute, and a missing action makes Execute do
 * nothing.
 */
using System;
using System.Windows.Input;

namespace Torrozo.UI.RecipeEditor
{
    public class DelegatedCommand:ICommand
    {
        //代理对象
        private Predicate<object> _canExecute;
        private Action<object> _execute;

        public DelegatedCommand(Predicate<object> CanExecute, Action<object> Execute)
        {
            _canExecute = CanExecute;    //是否可执
            _execute = Execute;              //具体要执行的 
        }

        public bool CanExecute(object parameter)
        {

            return _canExecute != null ? _canExecute(parameter) : true;

        }

        public event EventHandler CanExecuteChanged;

        public void Execute(object parameter)
        {
            if (_execute != null)
            {
                _execute(parameter);
            }

        }

        //手动执 行CanExecuteChanged方法中 的委托,我们也提供一个方法
        //手动激活该事件，建议写一个public的方法，因为有些时候需要在外部激活
        //该事件
        //引发 CanExecuteChanged方法
        public void RaiseCanExecuteChanged()
        {
            // Bound controls re-query CanExecute only when this is called, because the event is
            // not linked to WPF's automatic requery.
            if (CanExecuteChanged != null)
            {
                CanExecuteChanged(this, EventArgs.Empty);
            }

        }
    }
}
