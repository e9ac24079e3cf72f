// Namespaces the wizard's files import. NetworkAssessmentParser holds what the pre-scan analyzer
// reads (it comes with the analyzer's issue).
namespace NetworkAssessmentParser { }
namespace NetworkDetective { }
