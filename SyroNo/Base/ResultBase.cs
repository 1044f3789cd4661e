/*
 * Holds a return code, which FunctionBase treats as success when 0, and a message.
 */
namespace SyroNo.Base;

public class ResultBase
{
    public int ReturnCode { get; set; }
    public string? Message { get; set; }

    public ResultBase(int returnCode, string message)
    {
        ReturnCode = returnCode;
        Message = message;
    }
}
