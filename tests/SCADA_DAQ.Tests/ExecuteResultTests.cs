using SCADA.CommonLib.Data;
using Xunit;

namespace SCADA_DAQ.Tests
{
    public class ExecuteResultTests
    {
        [Fact]
        public void ResultConvertsToBoolAndValue()
        {
            ExecuteResult<int> result = 5;
            Assert.True(result);
            Assert.Equal(5, (int)result);
            Assert.False(new ExecuteResult());
        }
    }
}
