/*
 * Keeps the one GOAPLogger that receives GOAP debug events. InitAndStartLogger first stops the
 * previous logger, which unsubscribes it from the shared static delegates so it records nothing
 * more. It then stores the unit-test flag, creates a logger for the character, makes it current
 * and starts it.
 */
namespace GOAP
{
    public static class GOAPEditorLogger
    {
        public static bool UnitTestLogger { get; set; }
        public static GOAPLogger CurrentLogger { get; set; }


        public static GOAPLogger InitAndStartLogger(Character character, bool unitTestLogger = false)
        {
            if(CurrentLogger != null)
            {
                CurrentLogger.Stop();
                CurrentLogger = null;
            }
            UnitTestLogger = unitTestLogger;

            var logger = new GOAPLogger(character);
            CurrentLogger = logger;
            logger.Start();
            
            return logger;
        }


    }

}
