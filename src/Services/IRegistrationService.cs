namespace Talromex.Services
{
    public interface IRegistrationService
    {
        /// <summary>
        /// Failures come back as a message; nothing is thrown for invalid input.
        /// </summary>
        (bool Success, string Message) Register(
            string advocateName,
            string mobile,
            string email,
            string barCouncilNo,
            string address,
            string city,
            string state,
            string pinCode,
            string machineId,
            string registrationKey);
    }
}
