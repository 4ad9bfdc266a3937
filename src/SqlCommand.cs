/*
 * SqlCommandBase wraps a SqlCommand and adds typed parameters to it, so callers can build a
 * command and then pass its SqlCommand on for execution. SqlUpdateCommand and SqlProcedure only
 * pass the command through to the base.
 */
using System.Data.SqlClient;
using System.Data;
using System;
namespace MES.InterfaceOpen
{
    public class SqlCommandBase
    {
        /// <summary>
        /// sql command
        /// </summary>
        public SqlCommand SqlCommand
        {
            get { return this._cmd; }
        }
        protected SqlCommand _cmd = null;
        public SqlCommandBase(SqlCommand cmd)
        {
            this._cmd = cmd;
        }

        public void AddParam(string parameterName, SqlDbType sqlDbType, object value)
        {
            // The parameter is added and its value set in one step, so adding the same name twice
            // creates two parameters.
            _cmd.Parameters.Add(parameterName, sqlDbType).Value = value;
        }
        public void AddParamOut(string parameterName, SqlDbType sqlDbType, int size)
        {
            _cmd.Parameters.Add(parameterName, sqlDbType, size);
            // The size is needed for a variable-length output type so the returned value has room.
            _cmd.Parameters[parameterName].Direction = ParameterDirection.Output;
        }
        public void AddParamOutput(string parameterName, SqlDbType sqlDbType)
        {
            _cmd.Parameters.Add(parameterName, sqlDbType);
            // This sets the direction to ReturnValue rather than Output.
            _cmd.Parameters[parameterName].Direction = ParameterDirection.ReturnValue;
        }
        public void AddParam(string parameterName, SqlDbType sqlDbType, int size, object value)
        {
            _cmd.Parameters.Add(parameterName, sqlDbType, size).Value = value;
        }
        public void SetValue(object[] values)
        {
            // Values are matched by position, so the array must follow the order in which the
            // parameters were added.
            if (_cmd.Parameters.Count != values.Length) throw new Exception("The qty of value does not match the parameter(参数值与参数数量不一致)！");
            for (int i = 0; i <= values.Length - 1; i++)
            {
                _cmd.Parameters[i].Value = values[i];
            }
        }
        public void SetValue(string paramName, object value)
        {
            // The parameter is looked up by name and only its value is replaced; its type and
            // direction stay as they were added.
            SqlParameter p = _cmd.Parameters[paramName];
            if (p == null) throw new Exception("Parameter does not exist(参数不存在)！");
            p.Value = value;
        }
    }
    public class SqlUpdateCommand : SqlCommandBase
    {
        public SqlUpdateCommand(SqlCommand cmd)
            : base(cmd)
        {

        }
    }
    public class SqlProcedure : SqlCommandBase
    {
        public SqlProcedure(SqlCommand cmd)
            : base(cmd)
        {

        }
    }

}
