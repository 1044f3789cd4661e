/*
 * Runs a named operation. Callers fill Parameters and call Execute, which stores what DoExecute
 * returns. Any exception becomes ReturnCode -1 with a name-prefixed message. Success means
 * ReturnCode 0.
 */
namespace SyroNo.Base;

public abstract class FunctionBase<ParametersT, ResultT> where ParametersT : ParametersBase, new()
                                                         where ResultT : ResultBase, new()

{
    public ParametersT Parameters { get; protected set; }
    public ResultT Result { get; protected set; }
    protected string m_Name;

    protected FunctionBase(string name)
    {
        m_Name = name;
        Parameters = new ParametersT();
        Result = new ResultT();
    }

    public abstract ResultT DoExecute(ParametersT parameters);

    public virtual bool Execute()
    {
        try
        {
            Result = DoExecute(Parameters);
        }
        catch (Exception ex)
        {
            // DoExecute never returned, so the previous Result object receives the error.
            Result.ReturnCode = -1;
            Result.Message = $"{m_Name} failed: {ex.Message}";
        }
        return Result.ReturnCode == 0;
    }
}
