namespace ZenbeNo.Tests
{
    using Xunit;

    public class HeaderTests
    {
        [Fact]
        public void ProductHeaderOutsideASpecificationOnlyTellsWhereItWorks()
        {
            var addin = new Addin();
            addin.Click("AssemblyName");
            Assert.Equal(new[] { "Функция доступна в книге с разметкой, соответствующей типовой спецификации, на листе \"Спецификация\" " }, addin.Messages);
            Assert.Null(addin.Value("C3"));
            Assert.Null(addin.Value("D3"));
        }
    }
}
