namespace SpecialItems
{
    /// <summary>
    /// Constantes du M2M
    /// </summary>
    public static class Constants
    {
        #region Communication M2M

        /// <summary>
        /// Nombre maxi d'amplificateurs auquel on peut se connecter
        /// </summary>
        public const int MaximumDevices = 12;
        /// <summary>
        /// Timeout en 1/100s pour les messages ou réponses du M2M
        /// </summary>
        public const int TimeOut = 10000;

        /// <summary>
        /// Durée (en ms) d'attente d'une trame
        /// </summary>
        public const int CurveReceptionTimeOut = 800;
        /// <summary>
        /// Temps inter trame
        /// </summary>
        public const int TimeBetweenTwoDevices = 20;

        /// <summary>
        /// Nombre de points envoyé par le m2M à chaque trame
        /// </summary>
        public const int PointsPerFrame = 68;

        /// <summary>
        /// Durée (en ms) d'acquisition d'un point
        /// </summary>
        public const int PointAcquisitionTime = 8;

        /// <summary>
        /// Capacité maxi de la file de points dans le M2M
        /// </summary>
        public const int PointsQueueCapacity = 340;

        /// <summary>
        /// Durée (en ms) d'acquisition d'une trame complète
        /// </summary>
        public const int CompleteAcquisitionTime = PointsPerFrame * PointAcquisitionTime;

        public const int TimeToTurnOff = 1000;
        #endregion
    }
}
