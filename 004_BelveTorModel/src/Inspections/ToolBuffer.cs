/*
 * Holds no state, and construction and Detach do no work.
 */
namespace BelveTor.Model.Inspections
{
    public class ToolBuffer
    {
        public ToolBuffer()
        {
        }

        public void Detach()
        {
            
        }
    }
}
