using Newtonsoft.Json.Linq;
using SCADA.CommonLib;
using SCADA.CommonLib.Helper;
using SCADA.CommonLib.Service;
using Xunit;

namespace SCADA_DAQ.Tests.CommonLib
{
    public class CalcEndpoint
    {
        public int Add(int a, int b) => a + b;

        public RpcResponse<string> Echo(string text) => text + "!";

        public string Fail() => throw new System.InvalidOperationException("失败了");
    }

    public class RpcServiceTests
    {
        private static RpcRequest Request(string json) => JsonHelper.JsonDeserialize<RpcRequest>(json);

        [Fact]
        public void CallReachesTheRegisteredMethodByNameAndArgumentCount()
        {
            var rpc = RpcService.GetInstance();
            var endpoint = new CalcEndpoint();
            rpc.Regiseter(endpoint);
            try
            {
                var byPosition = rpc.RpcCall(Request("{\"RequestId\":\"r1\",\"RpcPara\":{\"Method\":\"Add\",\"Paras\":[2,3]}}"));
                Assert.True(byPosition.IsSucceed);
                Assert.Equal(5, byPosition.Data);
                Assert.Equal("r1", byPosition.RequestId);
                Assert.Equal(typeof(CalcEndpoint).FullName, byPosition.MethodFullName);

                var byName = rpc.RpcCall(Request("{\"RpcPara\":{\"Method\":\"Add\",\"Paras\":{\"b\":10,\"a\":1}}}"));
                Assert.Equal(11, byName.Data);

                var typed = rpc.RpcCall(Request("{\"RequestId\":\"r3\",\"RpcPara\":{\"Method\":\"Echo\",\"Paras\":[\"hi\"]}}"));
                Assert.IsType<RpcResponse<string>>(typed);
                Assert.Equal("hi!", typed.Data);
                Assert.Equal("r3", typed.RequestId);
            }
            finally
            {
                rpc.UnRegister(endpoint);
            }
        }

        [Fact]
        public void UnknownSignaturesAndFailuresComeBackAsErrors()
        {
            var rpc = RpcService.GetInstance();
            var endpoint = new CalcEndpoint();
            rpc.Regiseter(endpoint);
            try
            {
                var wrongCount = rpc.RpcCall(Request("{\"RpcPara\":{\"Method\":\"Add\",\"Paras\":[1]}}"));
                Assert.False(wrongCount.IsSucceed);
                Assert.Contains("Add+1", wrongCount.Error.Message);

                var thrown = rpc.RpcCall(Request("{\"RpcPara\":{\"Method\":\"Fail\",\"Paras\":[]}}"));
                Assert.False(thrown.IsSucceed);
                Assert.Contains("失败了", thrown.Error.Message);

                Assert.False(rpc.RpcCall(null).IsSucceed);
            }
            finally
            {
                rpc.UnRegister(endpoint);
            }
            Assert.False(rpc.RpcCall(Request("{\"RpcPara\":{\"Method\":\"Add\",\"Paras\":[2,3]}}")).IsSucceed);
        }
    }
}
