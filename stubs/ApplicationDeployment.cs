// Stand-in for ClickOnce (System.Deployment), which Mono ships empty. The application counts as
// deployed when the environment variable CLICKONCE_DATA_DIRECTORY names its data folder.
namespace System.Deployment.Application
{
    public class ApplicationDeployment
    {
        public static ApplicationDeployment CurrentDeployment
        {
            get
            {
                string dataDirectory = Environment.GetEnvironmentVariable("CLICKONCE_DATA_DIRECTORY");
                if (string.IsNullOrEmpty(dataDirectory))
                    throw new InvalidOperationException("The application is not deployed: CLICKONCE_DATA_DIRECTORY is not set.");
                return new ApplicationDeployment { DataDirectory = dataDirectory };
            }
        }

        public string DataDirectory { get; private set; }
    }
}
