using Xunit;

namespace LguRuTranslation.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartInEmptyGameFolderLoadsDictionaryAndTranslatesAddOnLiteral()
        {
            string output = ExampleRun.Run(ExampleRun.NewGameFolder());

            Assert.Contains("Словарь перевода загружен: 11 записей", output);
            Assert.Contains("УР 1: пчёлы наносят на 20% меньше урона", output);
        }
    }
}
