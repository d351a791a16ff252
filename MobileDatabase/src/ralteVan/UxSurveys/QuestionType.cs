/*
 * Lists the survey question kinds; the members have no explicit values, so they are numbered from
 * 0 in order, with None at 14.
 */
namespace ralteVan.UxSurveys
{
    public enum QuestionType
    {
        YesNoQuestion,
        IntegerQuestion,
        DecimalQuestion,
        MoneyQuestion,
        TextQuestion,
        DateTimeQuestion,
        DateQuestion,
        SignatureQuestion,
        TimeQuestion,
        PercentQuestion,
        ChoiceQuestion,
        RecordQuestion,
        MultiPartQuestion,
        ImageQuestion,
        None
    }
}
